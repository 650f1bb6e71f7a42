/*
 * Updates an installed program from a web directory listing, with the user confirming or declining
 * in a window. The constructor applies a dark or light theme from a settings file. The yes handler
 * first downloads every top-level file into a temporary folder, then removes the old top-level
 * files and moves the new ones in. After that it adds any lib files that are missing locally. The
 * download loops rely on the two regex helpers to pull names from the listing HTML, and on
 * IsPlainFileName to filter those names.
 */
using MahApps.Metro;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;

namespace ValraLor
{
    public partial class MainWindow
    {
        /// <summary>
        ///     Get the Regex pattern for extracting directory listings for a given url.
        /// </summary>
        /// <param name="url">The url to use</param>
        public static string GetDirectoryListingRegexForUrl(string url)
        {
            // Only this exact listing URL is known; any other string throws NotSupportedException.
            // The pattern captures each anchor's text as the group "name", and since . does not
            // cross newlines, each match stays within one line.
            if (url.Equals("http://updates.example/builds/latest/"))
            {
                return "<a href=\".*\">(?<name>.*)</a>";
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the Regex pattern for extracting Lib directory listings for a given url.
        /// </summary>
        /// <param name="url">The url to use</param>
        public static string GetDirectoryListingRegexForUrlLib(string url)
        {
            // Same contract as GetDirectoryListingRegexForUrl, but for the lib listing URL.
            if (url.Equals("http://updates.example/builds/latest/lib/"))
            {
                return "<a href=\".*\">(?<name>.*)</a>";
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks that a name from a directory listing is a single file name without folder parts.
        /// </summary>
        /// <param name="name">The name to check</param>
        private static bool IsPlainFileName(string name)
        {
            // Rejects names holding any character that is invalid in a file name, which on Windows
            // includes both slashes. So "lib/" fails and "app.dll" passes, and a listing entry can
            // never write outside the target folder.
            return !string.IsNullOrEmpty(name)
                   && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                   && name != "."
                   && name != "..";
        }


        public MainWindow()
        {
            InitializeComponent();

            // The path is relative to the working directory. First throws if the file is empty,
            // and any value other than "0" or "1" leaves the current style unchanged.
            var light = File.ReadLines("lib\\light.txt").First();

            if (light == "0")
            {
                var theme = ThemeManager.DetectAppStyle(Application.Current);
                ThemeManager.ChangeAppStyle(Application.Current,
                                            ThemeManager.GetAccent("Blue"),
                                            ThemeManager.GetAppTheme("BaseDark"));
            }
            if (light == "1")
            {
                var theme = ThemeManager.DetectAppStyle(Application.Current);
                ThemeManager.ChangeAppStyle(Application.Current,
                                            ThemeManager.GetAccent("Blue"),
                                            ThemeManager.GetAppTheme("BaseLight"));
            }
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is used as-is and later concatenated with file names without a separator,
            // so it must end with a backslash, for example C:\App\.
            var path = File.ReadAllText("path.txt");
            // The old file list is captured before any download, so only files that existed
            // beforehand are deleted later.
            var files = Directory.GetFiles(path);
            // The new files are fetched into a staging folder first, so a failed update leaves the install as it was.
            var staged = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "\\";

            var url = "http://updates.example/builds/latest/";
            var webrequest = (HttpWebRequest)WebRequest.Create(url);
            using (var response = (HttpWebResponse)webrequest.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))

            {
                var html = stream.ReadToEnd();
                var r = new Regex(GetDirectoryListingRegexForUrl(url));
                var matches = r.Matches(html);
                if (matches.Count > 0)
                {
                    foreach (Match match in matches)
                    {
                        // Skips the listing's header links and the lib folder entry, which is
                        // handled in the second phase.
                        if (match.Success && match.Groups["name"].ToString() != "Description" &&
                            match.Groups["name"].ToString() != "Parent Directory" 
                            && match.Groups["name"].ToString() != "lib/"
                            && IsPlainFileName(match.Groups["name"].ToString()))
                        {
                            using (var client = new WebClient())
                            {
                                client.DownloadFile("http://updates.example/builds/latest/" + match.Groups["name"],
                                                    staged + match.Groups["name"]);
                                Console.WriteLine(@"Downloaded: " + match.Groups["name"]);
                            }
                        }
                    }
                }
            }

            // This runs only after every download has finished. A failed request or download
            // throws out of the method before anything here is deleted.
            foreach (var file in files)
            {
                File.Delete(file);
                Console.WriteLine(@"Deleted: " + file);
            }
            foreach (var file in Directory.GetFiles(staged))
            {
                // The staged folder holds only the files just downloaded, so after the moves it is
                // empty and the non-recursive Directory.Delete below succeeds.
                File.Move(file, path + Path.GetFileName(file));
            }
            Directory.Delete(staged);

            // Existing lib files are never deleted. They only decide which lib entries still need
            // to be downloaded.
            var libFiles = Directory.GetFiles(path + "lib\\");

            url = "http://updates.example/builds/latest/lib/";
            webrequest = (HttpWebRequest)WebRequest.Create(url);
            using (var response = (HttpWebResponse)webrequest.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))

            {
                var html = stream.ReadToEnd();
                var rLib = new Regex(GetDirectoryListingRegexForUrlLib(url));
                var matches = rLib.Matches(html);
                if (matches.Count > 0)
                {
                    foreach (Match match in matches)
                    {
                        bool download = true;
                        if (match.Success && match.Groups["name"].ToString() != "Description" &&
                            match.Groups["name"].ToString() != "Parent Directory" &&
                            IsPlainFileName(match.Groups["name"].ToString()))
                        {
                            foreach (var libFile in libFiles)
                            {
                                // Recovers the bare file name: C:\App\lib\a.dll gives lib\a.dll,
                                // then dropping the four characters of "lib\" leaves a.dll.
                                int libIndex = libFile.LastIndexOf("lib\\");
                                var fromLib = libFile.Substring(libIndex);
                                var libFileName = fromLib.Substring(4, fromLib.Length - 4);

                                // Any local file with the same name suppresses the download, so an
                                // outdated lib file with an unchanged name is kept.
                                if (match.Groups["name"].ToString() == libFileName || match.Groups["name"].ToString()=="ValraLor/")
                                {
                                    download = false;
                                }
                            }
                            if (download)
                            {
                                using (var client = new WebClient())
                                {
                                    client.DownloadFile("http://updates.example/builds/latest/lib/" + match.Groups["name"],
                                                        path + "lib\\" + match.Groups["name"]);
                                    Console.WriteLine(@"Downloaded: lib/" + match.Groups["name"]);
                                }
                            }
                        }
                    }
                }
            }

            Console.WriteLine(@"Done");

            // Shuts the app down once both phases finish. An exception earlier in the handler ends
            // the method before this point.
            Application.Current.Shutdown();
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            var path = File.ReadAllText("path.txt");
            // Closes without touching any files.
            Application.Current.Shutdown();
        }
    }
}
