using System;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using WorkflowCore.Interface;

namespace miriRel
{
    /// <summary>
    /// Holds the started workflow host with the image workflows registered. The host keeps its
    /// workflows in TelemetryDb, so those left unfinished by an earlier run go on when it starts.
    /// </summary>
    public class WorkflowManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static WorkflowManager instance = null;
        private static readonly object padlock = new object();

        public IWorkflowHost host { get; set; }

        private WorkflowManager()
        {
            IServiceCollection services = new ServiceCollection();
            services.AddLogging();
            services.AddWorkflow(x => x.UsePersistence(sp => new TelemetryDbPersistenceProvider()));
            host = services.BuildServiceProvider().GetService<IWorkflowHost>();
            host.RegisterWorkflow<ImgUploadWorkflow, ImgUploadObject>();
            host.RegisterWorkflow<PRIVERIOWorkflow, PRIVERIOImage>();
            host.Start();
            log.Info("Workflow host started");
        }

        public static WorkflowManager GetInstance()
        {
            lock (padlock)
            {
                if (instance == null)
                    instance = new WorkflowManager();
                return instance;
            }
        }

        public static void Shutdown()
        {
            lock (padlock)
            {
                instance?.host.Stop();
                instance = null;
            }
        }
    }
}
