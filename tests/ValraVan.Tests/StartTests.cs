using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ValraVan.Tests
{
    [Collection("Permission service")]
    public class StartTests
    {
        /// <summary>
        /// Runs the program's entry point on the test run's UI thread; a timer on that thread notes
        /// the caption of every window shown (message boxes included) and closes it, so a modal
        /// box ends. Returns the captions in order, once the entry point has returned.
        /// </summary>
        private static List<string> RunProgram()
        {
            var shown = new List<string>();
            UiThread.Run(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            shown.Add(form.Text);
                            form.Close();
                        }
                    };
                    timer.Start();
                    typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[0]);
                }
            });
            return shown;
        }

        [Fact]
        public void A_start_the_permission_service_refuses_ends_through_the_program_message()
        {
            using (var service = new PermissionServiceProcess())
            {
                Environment.SetEnvironmentVariable("BRIMETO_PERMISSION_SERVICE_URL", service.Address);
                try
                {
                    var shown = RunProgram();

                    // Only Program.Main's box ("Error"), no main window.
                    Assert.Equal(new[] { "Error" }, shown);
                    Assert.Contains(service.Log, line => line.StartsWith("Register:") && line.EndsWith("refused"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRIMETO_PERMISSION_SERVICE_URL", null);
                }
            }
        }
    }
}
