/*
 * Reads serial printer settings from appSettings on every property access, with no caching;
 * TEFCancel.Print applies them to a SerialPort when the terminal has no named printer.
 */
using System;
using System.IO.Ports;
using jalriren.repository;
using jalriren.repository.Helpers;
using System.Configuration;
using jalriren.entities;

namespace jalriren.services.core.Controllers
{
    public class PrinterSettings
    {
        public static string PortName { get { return ConfigurationManager.AppSettings["Printer.PortName"]; } }
        public static int BaudRate { get { return ConfigurationManager.AppSettings["Printer.BaudRate"].ToInt32(0); } }
        /// <summary>
        /// The setting is stored as the enum's integer value and cast directly, as StopBits and
        /// Handshake below are too.
        /// </summary>
        public static Parity Parity { get { return (Parity)ConfigurationManager.AppSettings["Printer.Parity"].ToInt32(0); } } 
        public static int DataBits { get { return ConfigurationManager.AppSettings["Printer.DataBits"].ToInt32(0); } }
        public static StopBits StopBits { get { return (StopBits)ConfigurationManager.AppSettings["Printer.StopBits"].ToInt32(0); } }
        public static Handshake Handshake { get { return (Handshake)ConfigurationManager.AppSettings["Printer.Handshake"].ToInt32(0); } }
    }
}
