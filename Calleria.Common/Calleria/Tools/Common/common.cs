using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Calleria.Tools.Common
{
    /// <summary>
    /// Machine and input helpers shared by the programs: this system's name and address, the
    /// install folder, drive space, checks of IP addresses, mobile numbers and e-mail addresses.
    /// </summary>
    public class common
    {
        public enum popupType
        {
            _information
        }

        public string getCurrentSystemName()
        {
            return Environment.MachineName;
        }

        /// <summary>The first IPv4 address of this system, loopback when it has no other.</summary>
        public IPAddress getCurrentSystemPraimaryIP()
        {
            IPAddress address = getNetwrokSystemIP(Dns.GetHostName());
            return address ?? IPAddress.Loopback;
        }

        /// <summary>The first IPv4 address a system name resolves to, or null.</summary>
        public IPAddress getNetwrokSystemIP(string systemName)
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(systemName);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                    ?? addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>The address when the text is a dotted IPv4 address, otherwise null.</summary>
        public IPAddress checkValidIPAddress(string ipAddress)
        {
            IPAddress address;
            if (ipAddress != null && ipAddress.Count(ch => ch == '.') == 3 && IPAddress.TryParse(ipAddress.Trim(), out address))
            {
                return address;
            }
            return null;
        }

        /// <summary>
        /// The install folder: the parent of the running program's Bin folder, the folder this
        /// library is loaded from (also under mono-service, whose application base is elsewhere).
        /// </summary>
        public string getInstallPath()
        {
            string binPath = Path.GetDirectoryName(new Uri(typeof(common).Assembly.CodeBase).LocalPath);
            return Path.GetDirectoryName(binPath);
        }

        /// <summary>The free space of the drive holding the path, in the unit asked for.</summary>
        public double getTotalDriveSize(sizeRetrunType returnType, string driveName)
        {
            double size = new DriveInfo(driveName).TotalFreeSpace;
            if (returnType == sizeRetrunType.isKB)
            {
                size = size / 1024;
            }
            else if (returnType == sizeRetrunType.isMB)
            {
                size = size / (1024 * 1024);
            }
            return size;
        }

        /// <summary>
        /// Runs a program elevated (the runas verb; not on XP) and waits for it; errorMessage is ""
        /// or why it could not be started.
        /// </summary>
        public void excuteRunProcessAsAdministrator(string fileName, string arguments, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                ProcessStartInfo proc = new ProcessStartInfo(fileName, arguments);
                proc.UseShellExecute = true;
                if (!osInfo.isXPSystem())
                {
                    proc.Verb = "runas";
                }
                proc.WindowStyle = ProcessWindowStyle.Hidden;
                Process p = Process.Start(proc);
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Splits a comma-separated list of mobile numbers into the invalid ones and the valid ones
        /// (digits only, the given length, or that length after a leading 0 or 91), each comma-joined.
        /// </summary>
        public void isValidMobileNumber(string mobileNumbers, int numberLength, out string invalidNumbers, out string validNumbers)
        {
            List<string> invalid = new List<string>();
            List<string> valid = new List<string>();
            foreach (string part in (mobileNumbers ?? "").Split(','))
            {
                string number = part.Trim();
                if (number.Length == 0)
                {
                    continue;
                }
                string digits = number.StartsWith("+") ? number.Substring(1) : number;
                if (digits.Length > numberLength && (digits.StartsWith("91") || digits.StartsWith("0")))
                {
                    digits = digits.Substring(digits.Length - numberLength);
                }
                if (digits.Length == numberLength && digits.All(char.IsDigit))
                {
                    if (!valid.Contains(digits))
                    {
                        valid.Add(digits);
                    }
                }
                else
                {
                    invalid.Add(number);
                }
            }
            invalidNumbers = string.Join(",", invalid);
            validNumbers = string.Join(",", valid);
        }

        /// <summary>Splits a comma- or semicolon-separated list of e-mail addresses into the invalid and the valid ones, each comma-joined.</summary>
        public void IsValidEmail(string emailAddresses, out string invalidEmails, out string validEmails)
        {
            List<string> invalid = new List<string>();
            List<string> valid = new List<string>();
            foreach (string part in (emailAddresses ?? "").Split(',', ';'))
            {
                string mail = part.Trim();
                if (mail.Length == 0)
                {
                    continue;
                }
                if (Regex.IsMatch(mail, @"^[^@\s,;]+@[^@\s,;]+\.[^@\s,;]+$"))
                {
                    valid.Add(mail);
                }
                else
                {
                    invalid.Add(mail);
                }
            }
            invalidEmails = string.Join(",", invalid);
            validEmails = string.Join(",", valid);
        }

        public void ByteArrayToFile(byte[] byteArray, string fileNameWithPath)
        {
            File.WriteAllBytes(fileNameWithPath, byteArray);
        }
    }
}
