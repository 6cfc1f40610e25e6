/*
 * Implements the SMCL log interface by adding one row to a ListView for each message, with columns
 * for source type, severity, message and location. The list is emptied when the logger is created.
 */
using System.Drawing;
using Evnorio.Smcl.Debug;
using System.Windows.Forms;


namespace SMCLForms.Errors
{
    public class ErrorLog : ISmclLog
    {
        private ListView _Ctl;

        public ErrorLog(ListView ctl)
        {
            _Ctl = ctl;
            _Ctl.Items.Clear();
        }

        public void Write(SmclLogSourceType sourceType, string uri, SmclLogSeverityType severity, string location, string message)
        {
            ListViewItem newItem = new ListViewItem();
            
            newItem.Text = sourceType.ToString();

            // Error severity gets a red background and every other severity black; the colour is
            // set on the severity cell alone.
            newItem.SubItems.Add(severity.ToString()).BackColor = (severity == SmclLogSeverityType.Error) ? Color.Red : Color.Black ;

            newItem.SubItems.Add(message);
            

            newItem.SubItems.Add(location);           

            _Ctl.Items.Add(newItem);

            
        }
    }

   
}
