// Stand-in for PCLStorage (not the real library): the members PrinoVia calls, over real files.
// LocalStorage is the folder named by the environment variable PCLSTORAGE_LOCAL_STORAGE,
// else a per-user folder under LocalApplicationData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
        OpenIfExists = 3
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    public static class FileExtensions
    {
        /// <summary>
        /// The file is written before the task returns, so an I/O error is thrown at the call.
        /// PCLStorage's version is asynchronous and faults the returned task instead.
        /// </summary>
        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            File.WriteAllText(file.Path, contents);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The read also happens at the call, so a missing file throws here rather than faulting
        /// the task as PCLStorage does.
        /// </summary>
        public static Task<string> ReadAllTextAsync(this IFile file)
        {
            return Task.FromResult(File.ReadAllText(file.Path));
        }
    }

    internal class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PCLSTORAGE_LOCAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PCLStorage", "LocalStorage");
                Directory.CreateDirectory(path);
                return new DiskFolder(path);
            }
        }

        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(path) : null);
        }
    }

    internal class DiskFolder : IFolder
    {
        private readonly string path;

        public DiskFolder(string path)
        {
            this.path = path;
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string filePath = System.IO.Path.Combine(path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(filePath))
                File.Create(filePath).Dispose();
            return Task.FromResult<IFile>(new DiskFile(filePath));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string folderPath = System.IO.Path.Combine(path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(folderPath))
                Directory.Delete(folderPath, true);
            Directory.CreateDirectory(folderPath);
            return Task.FromResult<IFolder>(new DiskFolder(folderPath));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string filePath = System.IO.Path.Combine(path, name);
            if (!File.Exists(filePath))
                return Task.FromException<IFile>(new FileNotFoundException("File does not exist: " + filePath, filePath));
            return Task.FromResult<IFile>(new DiskFile(filePath));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            IList<IFile> files = Directory.GetFiles(path).Select(f => (IFile)new DiskFile(f)).ToList();
            return Task.FromResult(files);
        }
    }

    internal class DiskFile : IFile
    {
        public DiskFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                return Task.FromException(new FileNotFoundException("File does not exist: " + Path, Path));
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
