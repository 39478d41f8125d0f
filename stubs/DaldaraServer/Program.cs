// Stand-in for the DALDARA web server (a server that cannot be had here): an HttpListener on
// 127.0.0.1 at the port given as the first argument.
//  GET  /energyparams.php?country=XX  answers the country's line of EnergyParams.txt (beside the exe)
//                                     as UnitCost=..|Co2Emissions=..|...; nothing for a country it lacks.
//  POST /energyusage.php    (LOGDate, EnergyConsumed, EnergyCost) and
//  POST /greenfeatures.php  (MasterControlled, ClientLoadThreshold, ControlledTurnOnDelay, ControlledTurnOffDelay)
//       record what came, as a line on the console and in the file given as the second argument
//       (default DaldaraPosts.log), and answer 1 when the fields are there and numeric, else 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace DaldaraServer
{
    /// <summary>
    /// Answers one request at a time in a loop that never returns, so a caller runs Main on a
    /// background thread; EnergyParams.txt is read again on every GET, and when several lines start
    /// with the country the last one gives the answer.
    /// </summary>
    public class Program
    {
        internal const string strEnergyParamsScript = "/energyparams.php";
        internal const string strEnergyUsageScript = "/energyusage.php";
        internal const string strGreenFeaturesScript = "/greenfeatures.php";

        public static void Main(string[] args)
        {
            string strDataFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EnergyParams.txt");
            string strRecordFile = (args.Length > 1) ? args[1] : "DaldaraPosts.log";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("DALDARA web server stand-in listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string strAnswer = string.Empty;
                string strPath = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "GET" && strPath == strEnergyParamsScript)
                {
                    string strCountry = context.Request.QueryString["country"];
                    foreach (string strLine in File.ReadAllLines(strDataFile))
                    {
                        if (strLine.StartsWith(strCountry + "|"))
                        {
                            strAnswer = strLine.Substring(strCountry.Length + 1);
                        }
                    }
                }
                else if (context.Request.HttpMethod == "POST" && (strPath == strEnergyUsageScript || strPath == strGreenFeaturesScript))
                {
                    string strBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Dictionary<string, string> fields = new Dictionary<string, string>();
                    foreach (string strPair in strBody.Split('&'))
                    {
                        string[] pair = strPair.Split('=');
                        fields[Uri.UnescapeDataString(pair[0])] = (pair.Length > 1) ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : string.Empty;
                    }
                    bool blnValid = (strPath == strEnergyUsageScript)
                        ? IsDate(fields, "LOGDate") && IsNumber(fields, "EnergyConsumed") && IsNumber(fields, "EnergyCost")
                        : IsNumber(fields, "MasterControlled") && IsNumber(fields, "ClientLoadThreshold") &&
                          IsNumber(fields, "ControlledTurnOnDelay") && IsNumber(fields, "ControlledTurnOffDelay");
                    strAnswer = blnValid ? "1" : "0";
                    string strRecord = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " POST " + strPath + " " + strBody + " -> " + strAnswer;
                    Console.WriteLine(strRecord);
                    File.AppendAllText(strRecordFile, strRecord + Environment.NewLine);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                byte[] answerBytes = Encoding.UTF8.GetBytes(strAnswer);
                context.Response.OutputStream.Write(answerBytes, 0, answerBytes.Length);
                context.Response.Close();
            }
        }

        private static bool IsNumber(Dictionary<string, string> fields, string strName)
        {
            double value;
            return fields.ContainsKey(strName) && double.TryParse(fields[strName], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool IsDate(Dictionary<string, string> fields, string strName)
        {
            DateTime value;
            return fields.ContainsKey(strName) && DateTime.TryParse(fields[strName], CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }
    }
}
