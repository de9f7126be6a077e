/*
 * Holds compile-time string constants for the launcher: release and develop base URLs for the
 * launcher and for the jalnodex and builder patch folders, plus file names and a package
 * identifier.
 */
namespace pelreNo
{
    public static class Define
    {
        // 실서버 (상용)
        public const string CommercialLauncherURL1 = "https://patch-cdn.example/Launcher/release/";
        /// <summary>
        /// Each URL2 constant holds the same string as its URL1 partner, and every URL ends in a
        /// slash, so a file name can be appended directly.
        /// </summary>
        public const string CommercialLauncherURL2 = "https://patch-cdn.example/Launcher/release/";
        public const string CommercialPatchURL1_jalnodex = "https://patch-cdn.example/WindowPatch/release/";
        public const string CommercialPatchURL2_jalnodex = "https://patch-cdn.example/WindowPatch/release/";
        public const string CommercialPatchURL1_builder = "https://patch-cdn.example/WindowBuilderPatch/release/";
        public const string CommercialPatchURL2_builder = "https://patch-cdn.example/WindowBuilderPatch/release/";

        // 테스트서버 (개발)
        public const string DevelopLauncherURL1 = "https://patch-cdn.example/Launcher/develop/";
        /// <summary>
        /// The develop URLs match the release URLs except for the final folder.
        /// </summary>
        public const string DevelopLauncherURL2 = "https://patch-cdn.example/Launcher/develop/";
        public const string DevelopPatchURL1_jalnodex = "https://patch-cdn.example/WindowPatch/develop/";
        public const string DevelopPatchURL2_jalnodex = "https://patch-cdn.example/WindowPatch/develop/";
        public const string DevelopPatchURL1_builder = "https://patch-cdn.example/WindowBuilderPatch/develop/";
        public const string DevelopPatchURL2_builder = "https://patch-cdn.example/WindowBuilderPatch/develop/";

        public const string launcherPatchFileName = "Patch.json";
        /// <summary>
        /// Both patch file names hold the same string.
        /// </summary>
        public const string contentPatchFileName = "Patch.json";
        public const string noticeFileName = "Noti.json";
        public const string iconFileName = "icon.ico";
        public const string packageName = "com.galnelor.jalnoDex.renvoza";
    }
}
