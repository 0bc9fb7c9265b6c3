/*
 * Copies an assembly's embedded manifest resources, except compiled .resources entries, to files
 * on disk. HTMLResourceHelper stores an assembly, a culture and an output path, with defaults, and
 * Extract passes them to the static ExtractHTMLResources. That method gets a target folder from
 * CreateResourceDirectory, names each file with ExtractFileName and writes it with
 * WriteStreamToFile. The culture appears only in a debug trace. WebBrowseHelper only keeps a
 * browser reference.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Reflection;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.Console
{
    public class WebBrowseHelper
    {
        System.Windows.Forms.WebBrowser m_Browser;
        public WebBrowseHelper(System.Windows.Forms.WebBrowser webBrowser)
        {
            m_Browser = webBrowser;

        }
    }

    public class HTMLResourceHelper
    {
        Assembly m_Assembly;
        string m_OutputPath;
        CultureInfo m_CultureInfo;
        /// <summary>
        /// A null culture defaults to the current UI culture and a null or empty path to the
        /// current directory; ExtractHTMLResources applies the same defaults for callers of the
        /// static method.
        /// </summary>
        public HTMLResourceHelper(Assembly assembly, CultureInfo cultureInfo, string outputPath)
        {
            m_Assembly = assembly;
            if (cultureInfo == null)
                cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            if (string.IsNullOrEmpty(outputPath))
                outputPath = System.Environment.CurrentDirectory;
            m_CultureInfo = cultureInfo;
            m_OutputPath = outputPath;
        }

        /// <summary>
        /// Creates the folder if it is missing and returns "" when it cannot be created.
        /// </summary>
        public string GetResourcePath()
        {
            return CreateResourceDirectory(m_OutputPath, m_Assembly);
        }

        public static string ExtractFileName(string ResourceManifestName)
        {
            // Keeps only the last two dot-separated parts: "App.Pages.index.html" becomes
            // "index.html", while "index.html" has only two parts and is returned unchanged.
            string[] parts = ResourceManifestName.Split(new char[] { '.' });
            return (parts.Length > 2) ? parts[parts.Length - 2] + '.' + parts[parts.Length - 1] : ResourceManifestName;
        }

        public static string CreateResourceDirectory(string rootPath, Assembly assembly)
        {
            string outputPath = "";

            // Resources of this helper's own assembly go straight into the root folder; any other
            // assembly gets a subfolder named after it.
            if (assembly.GetName().Name == typeof(HTMLResourceHelper).Assembly.GetName().Name)
                outputPath = rootPath;
            else
                outputPath = Path.Combine(rootPath, assembly.GetName().Name);

            if (Directory.Exists(outputPath)) return outputPath;

            // Creation errors are swallowed; the caller learns of failure only through the empty
            // string returned below.
            try
            {
                Directory.CreateDirectory(outputPath);
            }
            catch { }
            return Directory.Exists(outputPath) ? outputPath : "";
        }

        public static bool  WriteStreamToFile(Stream stream, String fileName)
        {
            bool res = true;
            try
            {
                long currentSize = 0;

                if (System.IO.File.Exists(fileName) == true)
                {
                    currentSize = new System.IO.FileInfo(fileName).Length;
                }
                // A file already on disk with the same length as the stream counts as current and
                // is not rewritten, even if its bytes differ.
                if (currentSize != stream.Length)
                {
                    int bytesRead;
                    byte[] buffer = new byte[8192];
                    // FileMode.Create truncates any older file, and the copy runs in 8 KB chunks
                    // until Read returns 0. Any exception makes the method return false.
                    using (System.IO.FileStream fileOutputStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0) fileOutputStream.Write(buffer, 0, bytesRead);
                }
            }
            catch { res = false;  }
            return res;
        }
       
        public bool Extract()
        {
            return HTMLResourceHelper.ExtractHTMLResources(m_Assembly, m_CultureInfo, m_OutputPath);
        }
        public static bool ExtractHTMLResources(Assembly assembly, CultureInfo cultureInfo, string outPutPath)
        {
            bool status = true;
            string funcName = "ExtractHTMLResources";
            try
            {
                Utils.TraceStart("Start {0} ", funcName);
                if (cultureInfo == null)
                    cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                if (string.IsNullOrEmpty(outPutPath))
                    outPutPath = System.Environment.CurrentDirectory;

                Utils.TraceDebug("Extracting HTML resources from {0} for Culture:{1}, OutPut to {2}", assembly.GetName().Name, cultureInfo.ToString(), outPutPath);


                string path = CreateResourceDirectory(outPutPath, assembly);
                if (String.IsNullOrEmpty(path))
                    throw new IOException("Cannot create directory.");
                foreach (string resourceName in assembly.GetManifestResourceNames())
                {
                    Utils.TraceDebug("Now Processing:{0}", resourceName);
                    // Compiled .resources entries are skipped; every other resource is written
                    // out.
                    if (!resourceName.EndsWith(".resources"))
                    {
                        string shortFileName = HTMLResourceHelper.ExtractFileName(resourceName);

                        Stream manifestResourceStream = assembly.GetManifestResourceStream(resourceName);

                        String fileName = System.IO.Path.Combine(path, shortFileName);
                        Utils.TraceDebug("Writing Resource File :{0}", fileName);
                        // A failed write only logs a warning, and the loop goes on to the next
                        // resource.
                        if (!WriteStreamToFile(manifestResourceStream, fileName))
                        {
                            Utils.TraceWarning("Failed to write resource file in {0}", fileName);
                        }
                        manifestResourceStream.Close();
                    }

                }
            }
            catch(Exception e)
            {
                // The error is traced and the trace closed, then the exception is rethrown, so
                // callers receive it instead of a false result.
                status = false;
                Utils.TraceError("An error occured in {0}:{1}", funcName, e.Message );
                Utils.TraceStop("");
                throw;
            }

            if (status)
                Utils.TraceStop("{0} Successfull",funcName);
            else Utils.TraceStop("{0} Failed.", funcName);
            return status;
        }

    }
}
