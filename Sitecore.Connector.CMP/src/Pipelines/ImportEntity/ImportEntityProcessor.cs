/*
 * Base for import entity processors. The pipeline calls Process(args), which skips the work once
 * the pipeline has been aborted. It then calls the subclass's Process(args, logger). Any exception
 * that escapes is logged, stored in args.Exception, and aborts the pipeline, so no later processor
 * runs. A subclass that catches its own errors can record an exception and still let the pipeline
 * go on.
 */
using Stylelabs.M.Sdk.Contracts.Base;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.Diagnostics;
using System;

namespace Sitecore.Connector.CMP.Pipelines.ImportEntity
{
    public abstract class ImportEntityProcessor
    {
        /// <summary>
        /// The field is static, so each constructor call replaces the value that every processor
        /// reads when it logs.
        /// </summary>
        private static CmpSettings _settings;

        public abstract void Process(ImportEntityPipelineArgs args, BaseLog logger);

        protected ImportEntityProcessor(BaseLog logger, CmpSettings settings)
        {
            Logger = logger;
            _settings = settings;
        }

        protected BaseLog Logger { get; }
        
        public virtual void Process(ImportEntityPipelineArgs args)
        {
            if(args.Aborted) return;

            Assert.IsNotNull(Logger, "Failed to get the logger service.");
            try
            {
                Process(args, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error(BaseHelper.GetLogMessageText(_settings.LogMessageTitle, ex.Message), ex, this);
                args.Exception = ex;
                args.AbortPipeline();
            }
        }

    }
}
