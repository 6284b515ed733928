/*
 * WCF linked-project settings: a single-service flag and a service name, kept as strings in the
 * base attribute dictionary.
 */
using System;

using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    public sealed class LinkedProjectSettingsWcf : LinkedProjectSettingsBase
    {
        public LinkedProjectSettingsWcf(string projectRootFolder)
            : base(projectRootFolder, LinkedProjectType.Wcf)
        {
            Init();
        }

        /// <summary>
        /// Seeds defaults after the base constructor: single service off, named "MyWcfService";
        /// LoadSettings later replaces these with whatever the XML holds.
        /// </summary>
        private void Init()
        {
            this.AdditionalAttributes.Add("wcfsingleservice", false.ToString());
            this.AdditionalAttributes.Add("wcfsingleservicename", "MyWcfService");
        }

        public bool WcfSingleService
        {
            get { return Boolean.Parse((string)(AdditionalAttributes["wcfsingleservice"])); }
            set { AdditionalAttributes["wcfsingleservice"] = value.ToString(); }
        }

        public string WcfSingleServiceName
        {
            get { return (string)AdditionalAttributes["wcfsingleservicename"]; }
            set { AdditionalAttributes["wcfsingleservicename"] = value; }
        }
    }
}
