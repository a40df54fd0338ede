/*
 * Declares the data exchanged with the repair service and the Windows Runtime types apps call.
 * Plain structs describe an uploaded file, a job, one mesh's statistics and a request's status,
 * and ResultDescription joins a job with statistics before and after repair. The internal result
 * structs pair a StatusDescription with a payload, while BrimetixResult and BrimetixClient are extern,
 * so their constructors go through the activation factories named in their Activatable attributes.
 */
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage.Streams;

namespace CyroNix
{

  /// <summary>
  /// Model file formats a stream can carry, with StreamNone for no format.
  /// </summary>
  [Version(16777216u)]
  public enum StreamFormat
  {
    StreamNone = 0,
    StreamStl = 1,
    Stream3mf = 2,
    StreamObj = 3,
  }

  /// <summary>
  /// Outcome of one request, carried beside the payload in each result struct and in BrimetixResult.
  /// </summary>
  [Version(16777216u)]
  public struct StatusDescription {
    public int success;
    public int httpstatus;
    public string httpmessage;
    public string error;
  }

  /// <summary>
  /// Same status-plus-payload shape as StringResult and JobResult, here holding raw bytes.
  /// </summary>
  internal struct BufferResult {
    internal StatusDescription status;
    internal byte[] data;
  }

  internal struct StringResult {
    internal StatusDescription status;
    internal string data;
  }


  [Version(16777216u)]
  public struct FileDescription {
    public string uuid;
    public string extension;
    public string description;
    public string creationDate;
    public string md5;
    public int fileSize;
  }

  [Version(16777216u)]
  public struct JobDescription {
    public string uuid;
    public string type;
    public string parameter;
    public string status;
    public string creationDate;
    public string lastChange;
    public string errmsg;
  }

  internal struct JobResult {
    internal StatusDescription status;
    internal ResultDescription data;
  }

  /// <summary>
  /// Statistics of one mesh: bounding box corners and sizes, face count, area, volume, shell and
  /// hole counts and topology flags.
  /// </summary>
  [Version(16777216u)]
  public struct ObjectDescription {
    public string fileuuid;
    public string filemd5;
    public string elapsedTime;
    public int fileSize;
    public float minX;
    public float minY;
    public float minZ;
    public float maxX;
    public float maxY;
    public float maxZ;
    public float sizeX;
    public float sizeY;
    public float sizeZ;
    public int faceCount;
    public float area;
    public float volume;
    public int shellCount;
    public int holeCount;
    public bool isManifold;
    public bool isNice;
    public bool isOrientable;
  }

  /// <summary>
  /// Ties a job to the statistics of its input model and of the repaired model so the two can be
  /// compared.
  /// </summary>
  [Version(16777216u)]
  public struct ResultDescription {
    public JobDescription job;
    public ObjectDescription original;
    public ObjectDescription repaired;
  }


  /// <summary>
  /// The Overload attributes give the two creation methods distinct metadata names for languages
  /// that cannot overload.
  /// </summary>
  [Guid(1108783693u, 44651, 21703, 91, 59, 101, 24, 118, 101, 196, 115)]
  [Version(16777216u)]
  [ExclusiveTo(typeof(BrimetixResult))]
  internal interface IBrimetixResultFactory {
    [Overload("CreateBrimetixResult1")] BrimetixResult CreateBrimetixResult(StatusDescription status);
    [Overload("CreateBrimetixResult2")] BrimetixResult CreateBrimetixResult(IRandomAccessStream repairedStream, ResultDescription description, StatusDescription status);
  }

  /// <summary>
  /// Default interface of BrimetixResult; the result has no instance members beyond its
  /// constructors and ToString.
  /// </summary>
  [Guid(3271592029u, 18011, 20733, 120, 46, 145, 33, 210, 93, 60, 7)]
  [Version(16777216u)]
  [ExclusiveTo(typeof(BrimetixResult))]
  internal interface IBrimetixResultClass {
  }

  [MarshalingBehavior(MarshalingType.Agile)]
  [Threading(ThreadingModel.Both)]
  [Version(16777216u)]
  [Activatable(typeof(IBrimetixResultFactory), 16777216u)]
  public sealed class BrimetixResult : IBrimetixResultClass, IStringable {
    public extern BrimetixResult(StatusDescription status);
    public extern BrimetixResult(IRandomAccessStream repairedStream, ResultDescription description, StatusDescription status);
    extern string IStringable.ToString();
  }

  [Guid(750724797u, 47120, 22556, 109, 113, 67, 30, 221, 162, 7, 81)]
  [Version(16777216u)]
  [ExclusiveTo(typeof(BrimetixClient))]
  internal interface IBrimetixClientClass {
    void Cancel();
    void SetCancelationToken();
  }

  [Guid(2153171653u, 32968, 21359, 70, 50, 190, 114, 242, 158, 27, 21)]
  [Version(16777216u)]
  [ExclusiveTo(typeof(BrimetixClient))]
  internal interface IBrimetixClientFactory {
    /// <summary>
    /// A client is created from a token or from a user name and password, each mapped to its
    /// factory method by its Overload name.
    /// </summary>
    [Overload("CreateBrimetixClient1")] BrimetixClient CreateBrimetixClient(string token);
    [Overload("CreateBrimetixClient2")] BrimetixClient CreateBrimetixClient(string user, string password);
  }

  [MarshalingBehavior(MarshalingType.Agile)]
  [Threading(ThreadingModel.Both)]
  [Version(16777216u)]
  [Activatable(typeof(IBrimetixClientFactory), 16777216u)]
  public sealed class BrimetixClient : IClosable, IBrimetixClientClass, IStringable {
    public extern BrimetixClient(string token);
    public extern BrimetixClient(string user, string password);
    public extern void Close();
    public extern void Cancel();
    public extern void SetCancelationToken();
    extern string IStringable.ToString();
  }

}
