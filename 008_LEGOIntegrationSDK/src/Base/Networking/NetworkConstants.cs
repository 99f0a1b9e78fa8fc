/*
 * Maps three header-related enums to the exact header names and media type strings used in
 * requests and responses. Any enum value without a case returns null, so callers have to handle
 * null.
 */
namespace LEGO.IntegrationSDK.Base.Networking
{

    public static class NetworkConstantMethodExtensions
    {
        public static string Identifier( this HTTPHeaderRequestField requestField )
        {
            switch ( requestField )
            {
                case HTTPHeaderRequestField.IfModifiedSince:
                    return "If-Modified-Since";
                    
                case HTTPHeaderRequestField.ContentType:
                    return "Content-Type";

                case HTTPHeaderRequestField.Accept:
                    return "Accept";
                
                default:
                    // Also covers values cast from integers that match no member.
                    return null;
            }
        }    

        public static string Identifier(this HTTPHeaderAcceptedContent requestField)
        {
            switch (requestField)
            {
                case HTTPHeaderAcceptedContent.JSON:
                    return "application/json";

                default:
                    return null;
            }
        }

        public static string Identifier(this HTTPHeaderResponseField requestField)
        {
            switch (requestField)
            {
                case HTTPHeaderResponseField.ETag:
                    return "ETag";

                case HTTPHeaderResponseField.LastModified:
                    // HTTP header names are case-insensitive, but an exact string comparison
                    // against this capitalized value only matches when the lookup ignores case.
                    return "LAST-MODIFIED";

                default:
                    return null;
            }
        }
    }
}
