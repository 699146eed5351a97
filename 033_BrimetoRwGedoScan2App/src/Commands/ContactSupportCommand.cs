/*
 * Starts a support e-mail through Utilities.SendMail. The subject is the entry assembly's name
 * followed by "(v", the published version and ")". The command can always execute.
 */
using System.Reflection;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;


namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class ContactSupportCommand : CommandBase
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        protected override void DoExecute(object parameter)
        {
            string applicationName = Assembly.GetEntryAssembly().GetName().Name;
            var version = Utilities.GetPublishedVersion();
            string subject = $"{applicationName} (v{version})";

            Utilities.SendMail("support@vendor.example", subject);
        }
    }
}
