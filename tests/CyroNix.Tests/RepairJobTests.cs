/*
 * One test a job of BrimetixClient2, run against the repair service stand-in started in-process
 * on a free loopback port, to which CYRONIX_BASEURL points the client.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using CyroNix;
using Microsoft.AspNetCore.Builder;
using RepairService;
using Windows.Storage.Streams;
using Xunit;

namespace CyroNix.Tests
{
    /// <summary>
    /// One service is started for all tests of the class and disposed after the last of them.
    /// Because the environment variable is process-wide, it has to be set before any test builds a
    /// client.
    /// </summary>
    public sealed class RepairServiceFixture : IAsyncLifetime
    {
        private WebApplication m_Service;

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and the address actually bound is in Urls
            // only after StartAsync has returned.
            m_Service = await RepairServer.StartAsync(new[] { "--urls", "http://127.0.0.1:0" });
            Environment.SetEnvironmentVariable("CYRONIX_BASEURL", m_Service.Urls.First() + "/api/");
        }

        public async Task DisposeAsync()
        {
            await m_Service.DisposeAsync();
        }
    }

    public sealed class RepairJobTests : IClassFixture<RepairServiceFixture>
    {
        private static async Task<IRandomAccessStream> Model(byte[] bytes)
        {
            var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            return stream;
        }

        private static byte[] Cube(string extension)
        {
            // The cube models are read from the test binaries' folder, so they must be copied to
            // the output.
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "cube" + extension));
        }

        private static void AssertCube(RepairResultHolder result)
        {
            Assert.Equal(1, result.Status.success);
            Assert.Equal("SUCCESS", result.Description.job.status);
            foreach (ObjectDescription measures in new[] { result.Description.original, result.Description.repaired })
            {
                // These numbers follow from a cube with edges of 10: 6 sides of 100 give an area
                // of 600, 10 cubed gives a volume of 1000, and 2 triangles per side give 12 faces.
                // Area and volume are compared to 3 decimals to allow for float rounding.
                Assert.Equal(new[] { 10.0, 10.0, 10.0 }, new double[] { measures.sizeX, measures.sizeY, measures.sizeZ });
                Assert.Equal(12, measures.faceCount);
                Assert.Equal(600.0, measures.area, 3);
                Assert.Equal(1000.0, measures.volume, 3);
                Assert.True(measures.isNice);
            }
        }

        [Fact]
        public async Task TokenClientRepairsStlAndClosing()
        {
            byte[] upload = Cube(".stl");
            var client = new BrimetixClient2("token");
            RepairResultHolder result = await client.RepairData(await Model(upload), StreamFormat.StreamStl);
            AssertCube(result);
            Assert.Equal((ulong)upload.Length, result.Stream.Size);

            client.Dispose();
            // After Dispose, RepairData is expected to throw ObjectDisposedException instead of
            // returning a failed status. That is why this client is not wrapped in using.
            await Assert.ThrowsAsync<ObjectDisposedException>(async () => await client.RepairData(await Model(upload), StreamFormat.StreamStl));
        }

        [Fact]
        public async Task UserPasswordClientRepairsObj()
        {
            using var client = new BrimetixClient2("user", "password");
            AssertCube(await client.RepairData(await Model(Cube(".obj")), StreamFormat.StreamObj));
        }

        [Fact]
        public async Task FailuresComeBackAsStatus()
        {
            using (var client = new BrimetixClient2(""))
            {
                // The service answers a request without an X-Authorization value with 401, and the
                // client is expected to report this in Status rather than throw.
                RepairResultHolder unauthorized = await client.RepairData(await Model(Cube(".stl")), StreamFormat.StreamStl);
                Assert.Equal(0, unauthorized.Status.success);
                Assert.Equal(401, unauthorized.Status.httpstatus);
            }
            using (var client = new BrimetixClient2("token"))
            {
                // These four bytes are too short for binary STL, and as ASCII they form one word
                // that is not "vertex". The reader therefore finds no triangles, Measure throws,
                // and the job fails with "The model cannot be read: it holds no triangles."
                RepairResultHolder unreadable = await client.RepairData(await Model(new byte[] { 1, 2, 3, 4 }), StreamFormat.StreamStl);
                Assert.Equal(0, unreadable.Status.success);
                Assert.Contains("cannot be read", unreadable.Status.error);
            }
        }

        [Fact]
        public async Task OtherFormatIsRefused()
        {
            using var client = new BrimetixClient2("token");
            // An unknown format is refused with an exception, not with a failed status.
            await Assert.ThrowsAsync<ArgumentException>(async () => await client.RepairData(await Model(Cube(".stl")), StreamFormat.StreamNone));
        }

        [Fact]
        public async Task CancelEndsRepairAndRearmedClientRepairs3mf()
        {
            using var client = new BrimetixClient2("token");
            var running = client.RepairData(await Model(Cube(".3mf")), StreamFormat.Stream3mf);
            // The delay lets the repair get under way before Cancel, and the cancelled call is
            // then expected to give null.
            await Task.Delay(500);
            client.Cancel();
            Assert.Null(await running);

            // After Cancel, the same client is expected to repair again only once
            // SetCancelationToken has been called.
            client.SetCancelationToken();
            AssertCube(await client.RepairData(await Model(Cube(".3mf")), StreamFormat.Stream3mf));
        }
    }
}
