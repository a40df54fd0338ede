/*
 * Supplies the address parts for calls to the repair service: a fixed base address, or the
 * CYRONIX_BASEURL environment variable where it is set, and relative
 * paths for uploading files, creating jobs, polling a job, fetching its results and downloading a
 * file's data.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace CyroNix
{
  static class BrimetixEndPoints
  {
    private const string CYRONIX_BASEURL = "https://modelrepair.azurewebsites.net/api/";

    public static string BaseUrl
    {
      get { return System.Environment.GetEnvironmentVariable("CYRONIX_BASEURL") ?? CYRONIX_BASEURL; }
    }

    public static string Files
    {
      get { return "/api/v101/files"; }
    }

    public static string Jobs
    {
      get { return "/api/v101/jobs"; }
    }

    public static string Status(string jobID)
    {
      return "/api/v101/jobs/" + jobID;
    }

    /// <summary>
    /// The job identifier is concatenated as given, so "42" yields "/api/v101/jobs/42/results".
    /// </summary>
    public static string Results(string jobID)
    {
      return "/api/v101/jobs/" + jobID + "/results";
    }

    public static string Download(string fileID)
    {
      return "/api/v101/files/" + fileID + "/data";
    }
  }
}
