using System;
using System.IO;
using System.Threading.Tasks;
using MessagePack;
using UnityEngine;

/// <summary>
/// Reads and writes the binary saves ("...En.dat"): a SaveManager.SaveObject as MessagePack, with
/// the options MessagePackInitializer builds. SaveManager picks the path (farm file or the shared
/// "main_" menu file) and swaps the written temp file into place itself.
/// </summary>
public static class SaveSystem
{
    static MessagePackSerializerOptions Options => MessagePackInitializer.serializerOptions ?? MessagePackSerializer.DefaultOptions;

    /// <summary>Returns null when the file is missing or cannot be read.</summary>
    public static SaveManager.SaveObject Load(string path)
    {
        if (!File.Exists(path))
            return null;
        try
        {
            return MessagePackSerializer.Deserialize<SaveManager.SaveObject>(File.ReadAllBytes(path), Options);
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveSystem: could not read save '{path}': {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Completes on the caller's thread, so the awaiting load goes on on the main thread.
    /// </summary>
    public static Task<SaveManager.SaveObject> LoadAsync(string path) => Task.FromResult(Load(path));

    /// <summary>
    /// Serializes the data at once (a snapshot of this moment) and writes it to path, on a
    /// background task unless runSynchronously (the save on quit). A failure faults the task.
    /// </summary>
    public static Task SaveAsync(SaveManager.SaveType type, SaveManager.SaveObject data, string path, bool runSynchronously)
    {
        try
        {
            byte[] bytes = MessagePackSerializer.Serialize(data, Options);
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            if (runSynchronously)
            {
                File.WriteAllBytes(path, bytes);
                return Task.CompletedTask;
            }
            return Task.Run(() => File.WriteAllBytes(path, bytes));
        }
        catch (Exception e)
        {
            return Task.FromException(new IOException($"Saving {type} to '{path}' failed: {e.Message}", e));
        }
    }
}
