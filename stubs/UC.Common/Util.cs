// Stand-in for the host client's SDK (UC.Common): small helpers, logging and the lock around a
// device's context. The host program that loads the plug-in can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UC.Common.Extensions
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Reads a boolean setting; a missing or unreadable value gives the default.
        /// </summary>
        public static bool ToSafe(this string value, bool defaultValue) =>
            bool.TryParse(value, out var result) ? result : defaultValue;

        /// <summary>
        /// The part before the first separator, or the whole text where there is none.
        /// </summary>
        public static string SplitLeft(this string value, string separator)
        {
            var index = value.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index);
        }

        public static string StripPrefix(this string value, string prefix, StringComparison comparison) =>
            value.StartsWith(prefix, comparison) ? value.Substring(prefix.Length) : value;

        public static IEnumerable<T> ToEnumerableWithNullCheck<T>(this IEnumerable<T> source) =>
            source ?? Enumerable.Empty<T>();

        /// <summary>
        /// The object as T, or default where it is null or of another type.
        /// </summary>
        public static T Cast<T>(this object value) => value is T result ? result : default;
    }
}

namespace UC.Common.Utils
{
    public static class DictionaryUtils
    {
        public static Dictionary<string, string> CreateStringDictionaryAndAdd(string key, string value) =>
            new Dictionary<string, string> { { key, value } };
    }
}

namespace UC.Common.Shims
{
    public static class HashUtils
    {
        /// <summary>
        /// MD5 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string Md5(string text) =>
            Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}

namespace UC.Common.Logging
{
    public enum DataDirection
    {
        Input,
        Output
    }

    public static class Logger
    {
        public static void Exception(Exception ex, string text, string method, int line) =>
            Console.Error.WriteLine($"{text} in {method} ({line}): {ex.GetType().Name}: {ex.Message}");
    }

    public static class DataLogger
    {
        public static void Log(string source, DataDirection direction, string text) =>
            Console.Error.WriteLine($"{source} {(direction == DataDirection.Input ? "<<" : ">>")} {text}");
    }
}

namespace UC.Common.Misc
{
    /// <summary>
    /// Holds an object and lets one caller at a time read or replace it.
    /// </summary>
    public class AsyncLocked<T>
    {
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private T _value;

        public Task UpdateObject(Func<T, Task<T>> update) =>
            Locked(async () => _value = await update(_value));

        /// <summary>
        /// The update returns the result and the new object together.
        /// </summary>
        public Task<TResult> UpdateObjectForResult<TResult>(Func<T, Task<Tuple<TResult, T>>> update,
            CancellationToken? cancellationToken) =>
            Locked(async () =>
            {
                var (result, value) = await update(_value);
                _value = value;
                return result;
            }, cancellationToken);

        public Task ReaderLock(Func<T, Task> read) => Locked(async () => { await read(_value); return true; });

        public Task<TResult> ReaderLockForResult<TResult>(Func<T, Task<TResult>> read) => Locked(() => read(_value));

        private async Task<TResult> Locked<TResult>(Func<Task<TResult>> action, CancellationToken? cancellationToken = null)
        {
            await _lock.WaitAsync(cancellationToken ?? CancellationToken.None);
            try
            {
                return await action();
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
