/*
 * Stand-in for the Windows Runtime: the Windows.Foundation types, the metadata attributes and the
 * interop extensions that CyroNix calls, each handing on to .NET. Not the Windows Runtime itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    /// <summary>
    /// An asynchronous operation that await works on; it hands on to the Task it wraps.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    public interface IClosable
    {
        void Close();
    }

    public interface IStringable
    {
        string ToString();
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> m_Task;

        public TaskAsyncOperation(Task<TResult> task)
        {
            m_Task = task;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return m_Task.GetAwaiter();
        }
    }
}

namespace Windows.Foundation.Metadata
{
    public enum MarshalingType
    {
        Agile = 2,
    }

    public enum ThreadingModel
    {
        Both = 3,
    }

    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version) { }
    }

    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { }
    }

    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName) { }
    }

    public sealed class OverloadAttribute : Attribute
    {
        public OverloadAttribute(string method) { }
    }

    public sealed class MarshalingBehaviorAttribute : Attribute
    {
        public MarshalingBehaviorAttribute(MarshalingType behavior) { }
    }

    public sealed class ThreadingAttribute : Attribute
    {
        public ThreadingAttribute(ThreadingModel model) { }
    }

    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(Type type, uint version) { }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeExtensions
    {
        /// <summary>
        /// Wraps the array without copying it, as the buffer the stream and hash calls take.
        /// </summary>
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ArrayBuffer(source);
        }

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
        {
            return new TaskAsyncOperation<TResult>(source);
        }
    }
}

// Namespaces the files only name in using lines. A namespace without a type is not seen from
// another assembly, so each holds one internal marker.
namespace Windows.Foundation.Collections { internal interface INamespaceMarker { } }
namespace Windows.UI.Xaml.Controls.Primitives { internal interface INamespaceMarker { } }
namespace Windows.UI.Xaml.Data { internal interface INamespaceMarker { } }
namespace Windows.UI.Xaml.Input { internal interface INamespaceMarker { } }
namespace Windows.UI.Xaml.Media { internal interface INamespaceMarker { } }
namespace Windows.UI.Xaml.Navigation { internal interface INamespaceMarker { } }
