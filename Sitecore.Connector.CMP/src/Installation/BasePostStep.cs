/*
 * Installation post step that imports translation files into the core database. Run calls
 * ImportTranslation, which reads every file in the temp subfolder named by FolderName under the
 * application base directory. Each file is imported by a background ImportLanguage job limited to
 * the languages defined in the master database. The file is deleted after its job finishes, and
 * the folder is removed at the end.
 */
using Sitecore.Configuration;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Install.Framework;
using Sitecore.Jobs;
using Sitecore.Shell.Applications.Globalization.ImportLanguage.ImportLanguageForm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Sitecore.Connector.CMP.Installation
{
    [Obsolete("Deprecated in SC 10.2.0 and will be removed in future releases.")]
    public abstract class BasePostStep : IPostStep
    {
        protected BasePostStep(string folderName)
        {
            this.FolderName = folderName;
        }

        protected string FolderName { get; private set; }

        public void Run(ITaskOutput output, NameValueCollection metaData)
        {
            Log.Info("Start import languages for '" + this.FolderName + "'", this);
            this.ImportTranslation();
            Log.Info("End import languages for '" + this.FolderName + "'", this);
        }

        protected virtual List<string> GetClientLanguages()
        {
            IEnumerable<Language> languages = LanguageManager.GetLanguages(Factory.GetDatabase("master"));

            return languages.Select(lang => lang.Name).ToList();
        }

        protected string[] GetTranslationFiles()
        {
            // For example, with a FolderName of "CMP Connector" the files are read from
            // <base>\temp\CMP Connector. A missing folder gives an empty array, so nothing is
            // imported.
            string tempFolderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
            string folderPath = System.IO.Path.Combine(tempFolderPath, this.FolderName);
            Log.Info("Path where languages located. (path: " + folderPath, this);
            return Directory.Exists(folderPath) ? Directory.GetFiles(folderPath) : System.Array.Empty<string>();
        }

        protected void ImportTranslation()
        {
            List<string> clientLanguages = this.GetClientLanguages();

            foreach (var translationFile in GetTranslationFiles())
            {
                // The job runs under the installing user, and its Importer writes to the core
                // database. It only accepts entries for the languages in clientLanguages.
                DefaultJobOptions importTranslationJob =
                    new DefaultJobOptions("ImportLanguage", "ImportLanguage", "shell", new Importer("core", translationFile, clientLanguages), "Import")
                    {
                        ContextUser = Context.User
                    };

                var job = JobManager.Start(importTranslationJob);
                // The code waits for each job to finish, so files are imported one at a time. A
                // file is deleted only after its own import has completed.
                job.Wait();

                // A failed file delete is logged and the loop goes on to the next file.
                try
                {
                    File.Delete(translationFile);
                }
                catch (Exception ex)
                {
                    Log.Error("Error during removing processed translation file", ex, this);
                }
            }

            try
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                path = System.IO.Path.Combine(path, this.FolderName);
                // Directory.Delete without the recursive flag throws if any file is still in the
                // folder, for example one that could not be deleted. That exception is caught and
                // logged.
                Directory.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Error("Error during removing processed translation file", ex, this);
            }

        }
    }
}
