/*
 * Saves and loads NFF files through real files in a fresh temporary folder for each call, with the
 * File class supplying the streams.
 */
using System;
using System.IO;
using SVxConverter.NFF;

namespace SVxConverter.NFF.Tests
{
    // Saves NFF files into a folder of their own and loads them back, as a caller does.
    internal static class NFFFileHelper
    {
        public static string NewFolder()
        {
            // A GUID in the name gives each call its own folder, so tests never share a file.
            string folder = Path.Combine(Path.GetTempPath(), "nff-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static TNFFErrorStatus Save(TNFFFile file, string fileName)
        {
            // Starts as an error, so success is reported only when SaveToFile sets nffErrorNone.
            TNFFErrorStatus status = TNFFErrorStatus.nffErrorInvalidGestalt;
            file.SaveToFile(fileName, new TNFFFile.SaveInfo { CreateFileStream = File.Create }, ref status);
            return status;
        }

        public static bool Load(TNFFFile file, string fileName) => file.LoadFromFile(fileName, File.OpenRead);

        public static T SaveAndLoad<T>(TNFFFile file, T loaded) where T : TNFFFile
        {
            string fileName = Path.Combine(NewFolder(), "file.nff");
            // Either failure throws here, so the test does not go on to assert against a
            // half-loaded file.
            if (Save(file, fileName) != TNFFErrorStatus.nffErrorNone || !Load(loaded, fileName))
                throw new InvalidOperationException("The file did not save and load.");
            return loaded;
        }
    }
}
