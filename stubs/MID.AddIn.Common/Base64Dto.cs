// Stand-in for MID.AddIn.Common.Base64Dto (MID.AddIn.Common library): a file's name and its base64 content.
namespace MID.AddIn.Common
{
    public class Base64Dto
    {
        public string Name { get; set; }

        public string Base64 { get; set; }
    }
}
