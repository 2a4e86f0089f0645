using System;
using System.Linq;
using System.Windows.Forms;

namespace DradaRel.Tests
{
    static class Dialogs
    {
        /// <summary>
        /// Runs a library call, closing each MessageBox it shows, and returns its code.
        /// </summary>
        public static int Dismissed(Func<int> call)
        {
            using (Timer timer = new Timer { Interval = 250 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                    }
                };
                timer.Start();
                return call();
            }
        }
    }
}
