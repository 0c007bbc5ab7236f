// Stand-in for the telemetry service, an outside service that is not rebuilt here. It sends
// nothing.
using System;

namespace SelsaRen.Common.ReactiveTelemetry
{
    /// <summary>
    /// Usage and error reports of the product; this stand-in keeps and sends nothing.
    /// </summary>
    public class Telemetry
    {
        private static readonly Telemetry m_instance = new Telemetry();

        public static Telemetry Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Starts reporting under the edition given ("Registered" or "Trial").
        /// </summary>
        public void Initialize(string edition, object options)
        {
        }

        public void Exception(Exception exception)
        {
        }

        public void Stop()
        {
        }
    }
}
