/*
 * Binds the base post step to the "CMP Connector" folder, so translation files are read from
 * temp\CMP Connector under the application base directory.
 */
using System;
using Sitecore.Install.Framework;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Jobs;
using Sitecore.Shell.Applications.Globalization.ImportLanguage.ImportLanguageForm;

namespace Sitecore.Connector.CMP.Installation
{
    [Obsolete("Deprecated in SC 10.2.0 and will be removed in future releases.")]
    public class PostStep : BasePostStep
    {
        public PostStep()
            : base("CMP Connector")
        {
        }
    }
}
