namespace CodeTriggerVSE
{
    /// <summary>
    /// Strings of the package and its tool window.
    /// </summary>
    internal static class Resources
    {
        public const string ToolWindowCaption = "Code Generator";
        public const string CanNotCreateWindow = "Can not create the tool window.";

        internal static class ResourceFiles
        {
            // Resource dictionary the package hands to MainCtrl as its theme.
            public const string application = "/VSE;component/ApplicationResources.xaml";
            public const string ApplicationName = "Code Generator";
        }
    }
}
