/*
 * Logs each event's category and action when a logger was given, then hands the whole event to
 * DrabeRexFacade's local telemetry, passing null as its fifth argument.
 */
using CytaLin.Commons.Interfaces;
using DrabeRex;

namespace FileOrganizer.Helper
{
    public class TelemetryDataCollector
    {
        private readonly ICytaLin _log;
        public TelemetryDataCollector(ICytaLin logger)
        {
            _log = logger;
        }
        public void RecordEvent(string category, string action, string label = null, double value = 0, bool nonInteractive = false)
        {
            _log?.Info($"{category} : {action}");
            DrabeRexFacade.AddLocalEventTelemetry(category, action, label, value, null, nonInteractive);
        }
    }
}
