using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace TORLAFEN.HashTools {
    /// <summary>
    /// Calculates MD5 hash.
    /// </summary>
    internal class HashHelper<T> where T : HashAlgorithm, new() {
        private const int MaxSize = 1048576;   // 1MB - file buffer size
        /// <summary>
        /// Calculates MD5 hash for the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static string ComputeFileHash(string fileName) {
            // A new algorithm instance per call keeps state from being shared between calls.
            T md5Provider = new T();
            string hash;
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, MaxSize)) {
                hash = Convert.ToBase64String(md5Provider.ComputeHash(file));
                file.Close();
            }
            return hash;
        }

        /// <summary>
        /// Calculates MD5 hash for all files.
        /// The modules hash is not independent from their order because of implementation of TransformBlock method.
        /// Reordering of files will result into another hash value.
        /// However, this behaviour is kind of inherent to MD5 (or SHA) algorithms.
        /// In our concern, there is no problem because we are sure that if the files are the same, their order also shouldn't change.
        /// </summary>
        /// <param name="modules">Array of the ProcessModule objects.</param>
        /// <returns>Modules hash.</returns>
        public static string ComputeFilesHash(ProcessModule[] modules) {
            // Only the file names matter, in the order the process reports its modules.
            return ComputeFilesHash(Array.ConvertAll(modules, module => ((ProcessModule)module).FileName));
        }
        /// <summary>
        /// Calculates MD5 hash for all files.
        /// The modules hash is not independent from their order because of implementation of TransformBlock method.
        /// Reordering of files will result into another hash value.
        /// However, this behaviour is kind of inherent to MD5 (or SHA) algorithms.
        /// In our concern, there is no problem because we are sure that if the files are the same, their order also shouldn't change.
        /// </summary>
        /// <param name="fileNames">Array of the file names.</param>
        /// <returns>Modules hash.</returns>
        public static string ComputeFilesHash(string[] fileNames) {
            T md5Provider = new T();
            bool halt = false;
            // An empty list produces an empty string, not the hash of zero bytes.
            if (fileNames.Length > 0) {
                for (int i = 0; i < fileNames.Length; i++) {
                    string fileName = fileNames[i];
                    using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, MaxSize)) {
                        var buffer = new byte[MaxSize];
                        int read = file.Read(buffer, 0, MaxSize);
                        // Full 1 MB chunks are fed as they are read; a 2.5 MB file gives two full
                        // blocks here and a 0.5 MB remainder below.
                        while (read == MaxSize) {
                            md5Provider.TransformBlock(buffer, 0, read, buffer, 0);
                            read = file.Read(buffer, 0, MaxSize);
                        }
                        // Only the last file finalizes the hash, so all files form one continuous
                        // stream; the remainder of every other file is fed as an ordinary block.
                        if (i == fileNames.Length - 1)
                            md5Provider.TransformFinalBlock(buffer, 0, read);
                        else
                            md5Provider.TransformBlock(buffer, 0, read, buffer, 0);
                        file.Close();
                    }
                }
                // Reached only after every file was read, so a missing file throws instead of
                // returning a partial hash.
                halt = true;
            }
            return halt ? Convert.ToBase64String(md5Provider.Hash) : "";
        }
    }

    /// <summary>
    /// Calculates modules hash and application certificate.
    /// </summary>
    internal class ProcessHasher {
        private readonly Process _process;      // reference to process
        private bool _calculated;               // true is the certificate has been created
        private readonly string _appName = "";          // application name
        private readonly string _version = "";          // application version
        private string _appModulesHash;
        private const string TORLAFENKeyToken = "b6b45f27e2749b17";
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessHasher"/> class.
        /// </summary>
        /// <param name="process">Process</param>
        public ProcessHasher(Process process) {
            _process = process;
            _appName = Path.GetFileNameWithoutExtension(_process.MainModule.ModuleName);
            _version = _process.MainModule.FileVersionInfo.FileVersion;
            _appModulesHash = string.Empty;
        }
        /// <summary>
        /// Gets a value indicating whether the certificate has been calculated.
        /// </summary>
        /// <value><c>true</c> if certificate has been calculated; otherwise, <c>false</c>.</value>
        public bool Calculated {
            get {
                return _calculated;
            }
        }
        public string AppModulesHash {
            get {
                Calculate(false);
                return _appModulesHash;
            }
        }
        /// <summary>
        /// Returns a <see cref="Certificate"/> object.
        /// </summary>
        /// <value>Application certificate.</value>

        public Certificate Certificate {
            get {
                // Reading AppModulesHash here triggers the one-time calculation if it has not run
                // yet.
                return new Certificate(_appName, _version, AppModulesHash);
            }
        }
        protected bool IsClrImage(string fileName) {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                byte[] buffer = new byte[300];
                fs.Read(buffer, 0, 128);
                // Only files starting with the "MZ" DOS signature are looked at further; anything
                // else counts as not a managed assembly.
                if (buffer[0] != 'M' || buffer[1] != 'Z') return false;
                // The 32-bit value at offset 60 of the DOS header gives the file offset of the PE
                // signature.
                int offset = BitConverter.ToInt32(buffer, 60);
                fs.Seek(offset, SeekOrigin.Begin);
                fs.Read(buffer, 0, 24);
                if (buffer[0] != 'P' || buffer[1] != 'E') return false;
                fs.Read(buffer, 0, 224);
                // Only the PE32 optional header magic is accepted, so the data directory offsets
                // that follow assume the 32-bit layout.
                if (buffer[0] != 0x0B || buffer[1] != 0x01) return false;
                // Offset 0xD0 in the PE32 optional header holds the CLR runtime header directory
                // address; a non-zero value marks a managed image.
                int clrLink = BitConverter.ToInt32(buffer, 0xD0);
                return clrLink != 0;
            }
        }
        /// <summary>
        /// Calculates application modules hash.
        /// </summary>
        /// <param name="force">Set to <c>true</c> to recalculate the hash if it has already been calculated.</param>
        public void Calculate(bool force) {
            // The hash is computed once and cached; later reads of AppModulesHash reuse it unless
            // force is true.
            if (_calculated == false || force == true) {
                try {
                    // Refresh drops the cached module list so modules loaded since the last call
                    // are included.
                    _process.Refresh();
                    List<ProcessModule> modules = new List<ProcessModule>(_process.Modules.Count);
                    string basePath = Path.GetDirectoryName(_process.MainModule.FileName);

                    foreach (ProcessModule module in _process.Modules) {
                        //if we compute the hash for the modules located outside of the application directory it can cause unhaltor hangout.

                        if (!Path.GetDirectoryName(module.FileName).StartsWith(basePath))
                        {
                            continue;
                        }

                        // The main executable is always hashed and never checked for the excluded
                        // key token.
                        if (!module.FileName.Equals(_process.MainModule.FileName)) {
                            try {
                                if (IsClrImage(module.FileName)) {
                                    var an = AssemblyName.GetAssemblyName(module.FileName);
                                    var sb = new StringBuilder(16);
                                    // Each token byte is written as lowercase hex and compared
                                    // with TORLAFENKeyToken to drop the vendor's own signed
                                    // assemblies.
                                    foreach (var c in an.GetPublicKeyToken()) {
                                        sb.AppendFormat("{0:x}", c);
                                    }
                                    var publicKeyToken = sb.ToString();
                                    if (publicKeyToken.Equals(TORLAFENKeyToken)) {
                                        //we don't need this module to be included into the hash calculation
                                        continue;
                                    }
                                }
                            }
                            catch {
                           }
                         }
                        modules.Add(module);
                    }
                    // preparing certificate
                    _appModulesHash = HashHelper<MD5CryptoServiceProvider>.ComputeFilesHash(modules.ToArray());
                }
                catch {
                    // Any failure, such as a locked or unreadable module file, yields this fixed
                    // marker instead of a hash.
                    _appModulesHash = "<unknown>";
                }
                finally {
                    // Set even after a failure, so the marker value is cached until Calculate is
                    // called with force.
                    _calculated = true;
                }
            }
        }
    }
}
