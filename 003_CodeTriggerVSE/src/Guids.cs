namespace CodeTriggerVSE
{
    internal static class Guids
    {
        // The package's Guid, also the command set of its menu command (guidPackage in Menus.vsct).
        public static readonly System.Guid PackageGuid = new System.Guid("19c039a1-7f19-4016-89a9-17ed0502b6e2");
    }
}
