/*
 * Deletes one upload execution by its id. The id is fixed when the command is built, and executing
 * it logs the id and asks the activities service, taken from the global service locator, to delete
 * that execution.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Commands
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "binding instance")]
    internal sealed class DeleteSeuratUploadExecutionCommand : CommandBase
    {
        private readonly ICallarelActivitiesService _service;

        public DeleteSeuratUploadExecutionCommand(string executionId)
        {
            // A null id throws at once, so DoExecute never passes a null id; GetRequiredService
            // also throws here if no service is registered.
            ExecutionId = executionId ?? throw new ArgumentNullException(nameof(executionId));
            _service = ServiceLocator.Services.GetRequiredService<ICallarelActivitiesService>();
        }

        public string ExecutionId { get; }

        protected override void DoExecute(object parameter)
        {
            Logger.Info("Delete " + ExecutionId);
            
            _service.DeleteExecution(ExecutionId);
        }
    }
}
