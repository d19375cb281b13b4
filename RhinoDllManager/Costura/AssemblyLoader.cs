/*
 * Resolves assemblies the runtime cannot find by serving them from resources embedded in this
 * assembly. Attach hooks ResolveAssembly into the current domain's AssemblyResolve event. Each
 * request first checks a cache of names that failed before, then the assemblies already loaded,
 * then the embedded resource table. Table entries may be deflate-compressed and may have matching
 * symbol resources. Names that resolve to nothing are remembered, so later requests for them skip
 * the search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can be raised on several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Map a lowercase, optionally culture-prefixed assembly key to the manifest resource name
        /// that holds its image or its symbols; symbolNames starts empty.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Zero until Attach runs; it is set to 1 atomically so the handler is added only once.
        /// </summary>
        static int isAttached;

        static string CultureToString(CultureInfo culture)
        {
            // A null culture and the neutral culture both map to the empty string, so the two
            // compare equal.
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                // Matches on simple name and culture only, case-insensitively, ignoring version
                // and public key; e.g. a request for version 2.0 returns a loaded 1.0 that has the
                // same name and culture.
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            int count;
            var buffer = new byte[81920];
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            // Resources ending in .compressed hold deflate data. They are inflated fully into
            // memory and the copy is rewound to position 0 so callers read from the start. The
            // resource and deflate streams are closed here, and the returned copy is the caller's
            // to dispose.
            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var resultStream = new MemoryStream();
                    CopyTo(deflateStream, resultStream);
                    resultStream.Position = 0;

                    return resultStream;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            // A missing key yields null, which ReadFromEmbeddedResources treats as not embedded.
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from Length, so the stream must be able to report its length.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key: e.g. Foo.Resources with culture de becomes de.foo.resources,
            // while a neutral Foo becomes foo.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if(requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name)) {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; when a symbol resource exists it is loaded together with the
            // image.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // A name already recorded as unresolvable returns null at once, without searching
            // again.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var assemblyName = new AssemblyName(e.Name);

            // A matching assembly already in the domain is reused, so the same assembly is not
            // loaded a second time from the resources.
            var existingAssembly = ReadExistingAssembly(assemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // For a retargetable reference, the runtime's normal load is tried as a last
                // resort after the failure has been recorded.
                if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(assemblyName);
                }
            }

            return assembly;
        }

        static AssemblyLoader()
        {
            // Registers the one embedded entry known here, keyed by its lowercase simple name.
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and subscribes
            // the handler.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
