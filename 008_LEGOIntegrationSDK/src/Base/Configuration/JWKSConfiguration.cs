/*
 * Models the downloaded JSON Web Key Set, with one JWKSKey for each entry in its keys array.
 */
namespace LEGO.IntegrationSDK.Base.Configuration
{
    public class JWKSConfiguration : GenericConfiguration
    {
        /// <summary>
        /// Bound through its matching lowercase name, and null until deserialized.
        /// </summary>
        public virtual JWKSKey[] keys { get; private set; }
    }

    public class JWKSKey
    {
        public string kty { get; private set; }
        public string use { get; private set; }
        public string kid { get; private set; }
        public string x5t { get; private set; }

        public string e { get; private set; } //Exponent
        public string n { get; private set; } //Modulus
        public string[] x5c { get; private set; }
        public string alg { get; private set; }
    }
}
