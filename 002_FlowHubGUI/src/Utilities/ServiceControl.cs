/*
 * Starts, stops or restarts a Windows service by name through ServiceController, waiting up to
 * five seconds for the target status. Each method returns success as a bool. On failure
 * errorMessage holds the exception's message; on success it stays empty.
 */
using System;
using System.ServiceProcess;

namespace FlowHubGUI.Utilities {
    public class ServiceControl {
        public static bool Restart(string serviceName, out string errorMessage) {
            errorMessage = "";
            using ServiceController service = new(serviceName);

            try {
                int ticks = Environment.TickCount;

                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                int ticks2 = Environment.TickCount;
                // Stop and start share one five-second budget. For example, a stop that took 1200
                // ms leaves 3800 ms for the service to reach Running.
                timeout = TimeSpan.FromMilliseconds(5000 - (ticks2 - ticks));
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            } catch(Exception ex) {
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        public static bool Start(string serviceName, out string errorMessage) {
            errorMessage = "";
            using ServiceController service = new ServiceController(serviceName);

            try {
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            } catch (Exception ex) {
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        public static bool Stop(string serviceName, out string errorMessage) {
            errorMessage = "";
            using ServiceController service = new(serviceName);

            try {
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            } catch (Exception ex) {
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }
    }
}
