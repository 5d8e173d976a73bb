/*
 * Plain classes that ApiClient.Post fills from the service's JSON answer through JsonConvert, one
 * per kind of answer, most of them wrapping a list of records. Every value-type property is
 * nullable, so a field the answer leaves out reads as null rather than zero or false.
 */
using System.Collections.Generic;

// The service's answers. JSON names are the camel-case forms of the property names.
namespace IO.Swagger.Model
{
    /// <summary>Answer of companies/list.</summary>
    public class InlineResponse2006
    {
        public bool? Success { get; set; }
        public List<Company> Companies { get; set; }
    }

    public class Company
    {
        /// <summary>
        /// Only the id is kept; Newtonsoft by default ignores answer fields that have no matching
        /// property.
        /// </summary>
        public int? Id { get; set; }
    }

    /// <summary>Answer of contacts/individual/list.</summary>
    public class InlineResponse2016
    {
        public bool? Success { get; set; }
        public List<ContactIndividual> ContactIndividuals { get; set; }
    }

    public class ContactIndividual
    {
        public int? Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>Answer of the calls that change something: success, or an error code and message.</summary>
    public class InlineResponse2017
    {
        public bool? Success { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>Answer of portals/groups/list.</summary>
    public class InlineResponse2010
    {
        public bool? Success { get; set; }
        public List<PortalGroup> PortalGroups { get; set; }
    }

    public class PortalGroup
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Answer of portals/list.</summary>
    public class InlineResponse2011
    {
        public bool? Success { get; set; }
        public List<Portal> Portals { get; set; }
    }

    public class Portal
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public List<PortalUser> Invites { get; set; }
        public List<PortalUser> Members { get; set; }
    }

    public class PortalUser
    {
        public string Email { get; set; }
    }

    /// <summary>Answer of portals/roles/list.</summary>
    public class InlineResponse2012
    {
        /// <summary>
        /// PortalRole.Roles hides the roles only when this is false, so a missing (null) Success
        /// still counts as success.
        /// </summary>
        public bool? Success { get; set; }
        /// <summary>
        /// Each role is added as it stands to PortalRole's combo box, which shows its Name.
        /// </summary>
        public List<Role> PortalRoles { get; set; }
    }

    public class Role
    {
        /// <summary>
        /// A null id passes straight through PortalRole.GetPortalRoleId as a null role id.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Answer of portals/create.</summary>
    public class InlineResponse2013
    {
        public bool? Success { get; set; }
        /// <summary>
        /// Stays null if the answer holds no portal id.
        /// </summary>
        public int? PortalId { get; set; }
    }
}
