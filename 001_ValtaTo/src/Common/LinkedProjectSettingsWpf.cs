/*
 * WPF linked-project settings with an MVVM flag stored as a "True"/"False" string in the base
 * attribute dictionary.
 */
using System;

using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    public sealed class LinkedProjectSettingsWpf : LinkedProjectSettingsBase
    {
        public LinkedProjectSettingsWpf(string projectRootFolder)
            : base(projectRootFolder, LinkedProjectType.Wpf)
        {
            Init();
        }

        private void Init()
        {
            AdditionalAttributes.Add("usemvvm", false.ToString());
        }

        public bool UseMvvm
        {
            // The indexer throws if the key is absent, for example after loading XML without it.
            get { return Boolean.Parse((string)(AdditionalAttributes["usemvvm"])); }
            set { AdditionalAttributes["usemvvm"] = value.ToString(); }
        }
    }
}
