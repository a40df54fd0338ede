/*
 * Repairs one model through the CyroNix client, as an app calls it:
 *   RepairModel MODEL OUTPUT TOKEN  or  RepairModel MODEL OUTPUT USER PASSWORD
 * The format follows MODEL's extension; the repaired model is written to OUTPUT on success.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using CyroNix;
using Windows.Storage.Streams;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        // Three arguments choose the token client and four the user and password client. Any other
        // count prints the usage and exits with 2, which keeps usage errors apart from the exit
        // code 1 used for a cancelled or failed repair.
        if (args.Length < 3 || args.Length > 4)
        {
            Console.Error.WriteLine("usage: RepairModel MODEL OUTPUT TOKEN | MODEL OUTPUT USER PASSWORD");
            return 2;
        }
        var model = new InMemoryRandomAccessStream();
        // The whole file is read into memory and copied into an in-memory stream, which RepairData
        // takes together with the format.
        await model.WriteAsync(File.ReadAllBytes(args[0]).AsBuffer());
        // The extension is matched without regard to case, so "Cube.STL" gives StreamStl. Any
        // other extension gives StreamNone, which is passed on as it is, and the tests show
        // RepairData refusing it by throwing ArgumentException.
        StreamFormat format = Path.GetExtension(args[0]).ToLowerInvariant() switch
        {
            ".stl" => StreamFormat.StreamStl,
            ".3mf" => StreamFormat.Stream3mf,
            ".obj" => StreamFormat.StreamObj,
            _ => StreamFormat.StreamNone,
        };
        using (var client = args.Length == 3 ? new BrimetixClient2(args[2]) : new BrimetixClient2(args[2], args[3]))
        {
            RepairResultHolder result = await client.RepairData(model, format);
            // A null result from RepairData is reported as a cancellation, with exit code 1.
            if (result == null)
            {
                Console.WriteLine("cancelled");
                return 1;
            }
            StatusDescription status = result.Status;
            Console.WriteLine($"success {status.success}, httpstatus {status.httpstatus} {status.httpmessage}, error '{status.error}'");
            // A success of 0 covers both an HTTP error and a failed job, and OUTPUT is not written
            // in either case.
            if (status.success == 0)
            {
                return 1;
            }
            Console.WriteLine($"job {result.Description.job.uuid}: {result.Description.job.status}");
            Print("original", result.Description.original);
            Print("repaired", result.Description.repaired);
            // The buffer takes the whole size of the repaired stream. ReadBytes below needs every
            // one of those bytes loaded first, so a short load fails rather than writing a cut-off
            // file.
            byte[] repaired = new byte[result.Stream.Size];
            var reader = new DataReader(result.Stream.GetInputStreamAt(0));
            await reader.LoadAsync((uint)repaired.Length);
            reader.ReadBytes(repaired);
            File.WriteAllBytes(args[1], repaired);
            Console.WriteLine($"wrote {repaired.Length} bytes to {args[1]}");
            return 0;
        }
    }

    /// <summary>
    /// Every field of o is read directly, so o must not be null.
    /// </summary>
    static void Print(string name, ObjectDescription o)
    {
        Console.WriteLine($"{name}: size {o.sizeX} x {o.sizeY} x {o.sizeZ}, {o.faceCount} faces, area {o.area}, volume {o.volume}, " +
            $"{o.shellCount} shells, {o.holeCount} holes, manifold {o.isManifold}, nice {o.isNice}, orientable {o.isOrientable}");
    }
}
