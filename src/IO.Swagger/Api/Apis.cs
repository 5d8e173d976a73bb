/*
 * Wraps each service endpoint the plug-in calls in one typed method, grouped into a class per
 * area. Each method hands its path and its named fields to the inherited Post, which sends them as
 * multipart form data under the configured base path. Post then reads the JSON answer into the
 * response type named. Arguments left null are not sent, a Stream goes up as a file, and each call
 * blocks until the answer arrives and throws on a status of 400 or more.
 */
using System.IO;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    public class CompanyApi : ApiClient
    {
        public ApiResponse<InlineResponse2006> CompaniesListPostWithHttpInfo() =>
            Post<InlineResponse2006>("/companies/list");
    }

    public class ContactIndividualApi : ApiClient
    {
        /// <summary>
        /// Any filter left null drops out of the form, so ContactsIndividualListPostWithHttpInfo(5)
        /// sends only company_id=5.
        /// </summary>
        public ApiResponse<InlineResponse2016> ContactsIndividualListPostWithHttpInfo(int? companyId, string search = null, string email = null) =>
            Post<InlineResponse2016>("/contacts/individual/list", ("company_id", companyId), ("search", search), ("email", email));

        /// <summary>
        /// A null argument is left out of the form entirely, while an empty string is still sent as
        /// an empty field.
        /// </summary>
        public ApiResponse<InlineResponse2017> ContactsIndividualUpdatePostWithHttpInfo(int? id, string email, string firstName, string lastName, string phone) =>
            Post<InlineResponse2017>("/contacts/individual/update", ("id", id), ("email", email), ("first_name", firstName),
                ("last_name", lastName), ("phone", phone));

        public ApiResponse<InlineResponse2017> ContactsIndividualCreatePostWithHttpInfo(int? companyId, string firstName, string lastName,
            string email, string phone, string mobile) =>
            Post<InlineResponse2017>("/contacts/individual/create", ("company_id", companyId), ("first_name", firstName),
                ("last_name", lastName), ("email", email), ("phone", phone), ("mobile", mobile));
    }

    public class SigningApi : ApiClient
    {
        /// <summary>
        /// The file part is named after a FileStream's file name, or "file" for any other stream;
        /// the int arguments are written in invariant culture.
        /// </summary>
        public ApiResponse<InlineResponse2017> SigningRequestPostWithHttpInfo(string action, int? requestId, string title, Stream file,
            string email, string firstName, string lastName, string subject, string message, string language, int? expiresInDays) =>
            Post<InlineResponse2017>("/signing/request", ("action", action), ("request_id", requestId), ("title", title), ("file", file),
                ("email", email), ("first_name", firstName), ("last_name", lastName), ("subject", subject), ("message", message),
                ("language", language), ("expires_in_days", expiresInDays));
    }

    public class PortalApi : ApiClient
    {
        public ApiResponse<InlineResponse2010> PortalsGroupsListPostWithHttpInfo() =>
            Post<InlineResponse2010>("/portals/groups/list");

        public ApiResponse<InlineResponse2011> PortalsListPostWithHttpInfo(int? groupId) =>
            Post<InlineResponse2011>("/portals/list", ("group_id", groupId));

        public ApiResponse<InlineResponse2012> PortalsRolesListPostWithHttpInfo(int? groupId) =>
            Post<InlineResponse2012>("/portals/roles/list", ("group_id", groupId));

        public ApiResponse<InlineResponse2013> PortalsCreatePostWithHttpInfo(int? groupId, string name) =>
            Post<InlineResponse2013>("/portals/create", ("group_id", groupId), ("name", name));

        /// <summary>
        /// With a null folderId or portalId, that field is simply not sent.
        /// </summary>
        public ApiResponse<InlineResponse2017> PortalsSendfilePostWithHttpInfo(string email, Stream file, string firstName, string lastName,
            string title, string description, int? folderId, int? portalId) =>
            Post<InlineResponse2017>("/portals/sendfile", ("email", email), ("file", file), ("first_name", firstName),
                ("last_name", lastName), ("title", title), ("description", description), ("folder_id", folderId), ("portal_id", portalId));
    }

    public class InviteApi : ApiClient
    {
        /// <summary>
        /// A null roleId, as PortalRole.GetPortalRoleId gives when no role is listed, leaves
        /// role_id out of the form.
        /// </summary>
        public ApiResponse<InlineResponse2017> InvitePostWithHttpInfo(int? portalId, string email, string name, string message, int? roleId) =>
            Post<InlineResponse2017>("/invite", ("portal_id", portalId), ("email", email), ("name", name), ("message", message),
                ("role_id", roleId));
    }
}
