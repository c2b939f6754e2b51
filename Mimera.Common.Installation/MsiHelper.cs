using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Reads and sets the install session's properties through Windows Installer (msi.dll), writes
    /// to the session's log, and keeps the property data file: an XML file that carries the values
    /// of the immediate sequence to the actions that run later.
    /// </summary>
    public static class MsiHelper
    {
        const uint ErrorSuccess = 0;
        const uint ErrorMoreData = 234;
        const int InstallMessageInfo = 0x04000000;

        const string RootElementName = "MsiCustomActionData";
        const string PropertyElementName = "Property";
        const string NameAttributeName = "Name";

        static class NativeMethods
        {
            [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetPropertyW")]
            internal static extern uint MsiGetProperty(IntPtr hInstall, string szName, StringBuilder szValueBuf, ref uint pcchValueBuf);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetPropertyW")]
            internal static extern uint MsiSetProperty(IntPtr hInstall, string szName, string szValue);

            [DllImport("msi.dll")]
            internal static extern IntPtr MsiCreateRecord(uint cParams);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiRecordSetStringW")]
            internal static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

            [DllImport("msi.dll")]
            internal static extern int MsiProcessMessage(IntPtr hInstall, int eMessageType, IntPtr hRecord);

            [DllImport("msi.dll")]
            internal static extern uint MsiCloseHandle(IntPtr hAny);
        }

        /// <summary>
        /// Returns the value saved in the data file when the file holds the property (and then sets
        /// isDataFileLoaded), else the session's property. A failed session read throws.
        /// </summary>
        public static string MsiGetProperty(IntPtr hInstall, string propName, out bool isDataFileLoaded, string dataFileName)
        {
            isDataFileLoaded = TryReadPropertyFromFile(propName, dataFileName, out string value);
            if (isDataFileLoaded)
            {
                return value;
            }

            uint size = 256;
            while (true)
            {
                var buffer = new StringBuilder((int)size);
                uint length = size;
                uint result = NativeMethods.MsiGetProperty(hInstall, propName, buffer, ref length);
                if (result == ErrorSuccess)
                {
                    return buffer.ToString();
                }

                if (result != ErrorMoreData)
                {
                    throw new InvalidOperationException("MsiGetProperty(" + propName + ") failed: " + result);
                }

                size = length + 1;
            }
        }

        /// <summary>Sets the session property; returns Windows Installer's result, 0 on success.</summary>
        public static int MsiSetProperty(IntPtr hInstall, string propName, string value)
        {
            return (int)NativeMethods.MsiSetProperty(hInstall, propName, value ?? "");
        }

        public static int SetProperty(IntPtr hInstall, string propName, string value)
        {
            return SetProperty(hInstall, propName, value, null);
        }

        /// <summary>
        /// Sets the session property and, when a data file is named, saves the value there too, so
        /// the later actions read it. Returns the session's result, 0 on success.
        /// </summary>
        public static int SetProperty(IntPtr hInstall, string propName, string value, string dataFileName)
        {
            int result = MsiSetProperty(hInstall, propName, value);
            if (result != ErrorSuccess)
            {
                LogFile.Out("ERROR: MsiSetProperty(" + propName + ") returned " + result, LogFile.DebugLineType.Error);
            }

            if (!string.IsNullOrEmpty(dataFileName))
            {
                WritePropertyToFile(propName, value, dataFileName);
            }

            return result;
        }

        /// <summary>Adds the property to the data file, or replaces its value there.</summary>
        public static void WritePropertyToFile(string propName, string value, string dataFileName)
        {
            XDocument document = File.Exists(dataFileName) ? XDocument.Load(dataFileName) : new XDocument(new XElement(RootElementName));
            XElement property = document.Root.Elements(PropertyElementName).FirstOrDefault(e => (string)e.Attribute(NameAttributeName) == propName);
            if (property == null)
            {
                property = new XElement(PropertyElementName, new XAttribute(NameAttributeName, propName));
                document.Root.Add(property);
            }

            property.Value = value ?? "";
            string directory = Path.GetDirectoryName(dataFileName);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            document.Save(dataFileName);
        }

        /// <summary>Deletes the data file; true when there was one to delete. A failed delete throws.</summary>
        public static bool DeleteMsiPropertyFile(string dataFileName)
        {
            if (!File.Exists(dataFileName))
            {
                return false;
            }

            File.Delete(dataFileName);
            return true;
        }

        /// <summary>Writes one line to the session's log. A failure is only written to LogFile.</summary>
        public static void WriteLogFile(IntPtr hInstall, string message, string version)
        {
            IntPtr record = IntPtr.Zero;
            try
            {
                record = NativeMethods.MsiCreateRecord(1);
                // The text goes in field 1, so brackets in it are not read as property references.
                NativeMethods.MsiRecordSetString(record, 0, "[1]");
                NativeMethods.MsiRecordSetString(record, 1, "CustomAction " + version + ": " + message);
                NativeMethods.MsiProcessMessage(hInstall, InstallMessageInfo, record);
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: Could not write to the MSI log: " + e.Message, LogFile.DebugLineType.Error);
            }
            finally
            {
                if (record != IntPtr.Zero)
                {
                    NativeMethods.MsiCloseHandle(record);
                }
            }
        }

        static bool TryReadPropertyFromFile(string propName, string dataFileName, out string value)
        {
            value = "";
            if (string.IsNullOrEmpty(dataFileName) || !File.Exists(dataFileName))
            {
                return false;
            }

            XElement property = XDocument.Load(dataFileName).Root?.Elements(PropertyElementName).FirstOrDefault(e => (string)e.Attribute(NameAttributeName) == propName);
            if (property == null)
            {
                return false;
            }

            value = property.Value;
            return true;
        }
    }
}
