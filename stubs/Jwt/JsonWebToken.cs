/*
 * Stand-in for the static JsonWebToken class of the JWT package before 3.0, which no registry
 * serves here. It hands on to the served package's own decoder, which checks the signature.
 */
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        public static T DecodeToObject<T>(string token, string key, bool verify)
        {
            var serializer = new JsonNetSerializer();
            var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
            return decoder.DecodeToObject<T>(token, key, verify);
        }
    }
}
