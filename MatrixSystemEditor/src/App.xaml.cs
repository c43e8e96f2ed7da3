/*
 * Sets up process-wide exception handling when the application starts and forces software
 * rendering for every window. Exceptions raised on the UI thread are marked handled and written to
 * the log through common.Log, so the application keeps running. Exceptions from any other thread
 * are logged while the runtime decides whether to terminate. Unobserved task exceptions are only
 * marked observed.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MatrixSystemEditor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {     
        static Lierda.WPFHelper.LierdaCracker cracker = new Lierda.WPFHelper.LierdaCracker();

        protected override void OnStartup(StartupEventArgs e)
        {
            cracker.Cracker(100);
            // Switches off hardware acceleration for the whole process, so all WPF windows draw
            // with the software renderer.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            DispatcherUnhandledException += this.App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += this.TaskScheduler_UnobservedTaskException; ;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled keeps the dispatcher running instead of letting
                // the exception end the application.
                e.Handled = true;
                common.Log.WriteLogToFile(e.Exception.ToString() + e.Exception.Source.ToString());
            }
            catch (Exception ex)
            {
                // Reached when building the log text throws, for example when Source is null; the
                // secondary exception is logged instead.
                common.Log.WriteLogToFile(ex.ToString() + ex.Source.ToString());
            }
        }
        /// <summary>
        /// Raised for exceptions on any thread; logging here does not stop termination when
        /// IsTerminating is true.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)

        {

            StringBuilder builder = new StringBuilder();

            if (e.IsTerminating)

            {

                builder.Append("程序发生错误，将终止！\n");

            }

            builder.Append("捕获未处理异常：");

            if (e.ExceptionObject is Exception)

            {

                builder.Append(((Exception)e.ExceptionObject).Message);

            }

            else

            {

                builder.Append(e.ExceptionObject);

            }

            common.Log.WriteLogToFile(((Exception)e.ExceptionObject).ToString() + ((Exception)e.ExceptionObject).Source.ToString());

        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marks a faulted task's exception as observed so the runtime does not escalate it;
            // nothing is logged for these.
            e.SetObserved();
        }
    }
}
