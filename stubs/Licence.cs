// Stand-in for the licence service, which is not on these machines: permission is always refused,
// and no key is made. The product's hidden strings are neither decoded nor replaced.
namespace pelnovel
{
    public class Security
    {
        private static readonly Security Instance = new Security();

        public static Security GetInstance() => Instance;

        public string SecretProgramNameString { get; set; }
        public string SecretVersionNumberString { get; set; }

        public bool ObtainPermission(bool showDialog) => false;
    }

    public static class ResourceStrings
    {
        public static string GetString(int id) => string.Empty;
    }
}
