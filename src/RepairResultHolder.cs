/*
 * Holds the result of one repair request: the repaired model stream, its job and mesh description,
 * and the request status. A constructor sets them once and read-only properties expose them.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace CyroNix
  {
  [MarshalingBehavior(MarshalingType.Agile)]
  [Threading(ThreadingModel.Both)]
  [Version(16777216u)]
  [Activatable(typeof(IBrimetixResultFactory), 16777216u)]
  public sealed class RepairResultHolder : IBrimetixResultClass
    {
    // result real data
    private ResultDescription m_ResultDescription = new ResultDescription();

    // the repaired stored stream
    private IRandomAccessStream m_RepairedStream;

    // the repaired status information
    private StatusDescription m_StatusDescription = new StatusDescription();

    /// <summary>
    /// Field initializers run first, so all three initial values are replaced by the arguments.
    /// </summary>
    public RepairResultHolder(IRandomAccessStream repairedStream, ResultDescription description, StatusDescription status)
      {
      m_ResultDescription = description;
      m_RepairedStream = repairedStream;
      m_StatusDescription = status;
      }

    /// <summary>
    /// Only the status is set here, so Stream stays null and Description keeps its default struct,
    /// and callers reading them get those values.
    /// </summary>
    public RepairResultHolder(StatusDescription status)
      {
      m_StatusDescription = status;
      }

    public IRandomAccessStream Stream
      {
      get { return m_RepairedStream; }
      }

    public ResultDescription Description
      {
      get { return m_ResultDescription; }
      }

    public StatusDescription Status
      {
      get { return m_StatusDescription; }
      }
    }
}
