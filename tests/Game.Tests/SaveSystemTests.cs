/*
 * Checks that SaveSystem writes a save object to a file and reads it back with the same values,
 * and that a missing or unreadable file loads as null instead of throwing. Each test uses its own
 * randomly named file in the temp folder and deletes it afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SaveSystemTests
{
    [Fact]
    public async Task SavedFarmLoadsBackWithTheSameValues()
    {
        // MessagePack is set up before the first serialization.
        MessagePackInitializer.Initialize();
        // A random name keeps runs apart; the name ends in "En.dat" like the game's save files.
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "En.dat");
        var save = new SaveManager.SaveObject
        {
            saveGoldAmount = 1234,
            savePlayTime = 98.5,
            saveCurrentBounds = new BoundsInt(new Vector3Int(-3, -2, 0), new Vector3Int(10, 8, 1)),
            saveTileDatasList = new List<SaveManager.SaveTileInfo> { new SaveManager.SaveTileInfo { tilePos = new Vector2Int(4, -1), wa_E = 0.5f, locked = true } },
        };

        // Awaited so the file is complete before Load reads it.
        await SaveSystem.SaveAsync(SaveManager.SaveType.Main, save, path, true);
        SaveManager.SaveObject loaded = SaveSystem.Load(path);
        // Deleted right after loading; the checks use the loaded copy.
        File.Delete(path);

        Assert.Equal(1234, loaded.saveGoldAmount);
        Assert.Equal(98.5, loaded.savePlayTime);
        // A negative origin and the size come back exactly.
        Assert.Equal(new BoundsInt(new Vector3Int(-3, -2, 0), new Vector3Int(10, 8, 1)), loaded.saveCurrentBounds);
        Assert.Equal(new Vector2Int(4, -1), loaded.saveTileDatasList[0].tilePos);
        Assert.Equal(0.5f, loaded.saveTileDatasList[0].wa_E);
        Assert.True(loaded.saveTileDatasList[0].locked);
    }

    [Fact]
    public void MissingOrDamagedSaveLoadsAsNull()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // No file at the path loads as null.
        Assert.Null(SaveSystem.Load(path));
        // Three bytes that do not form a save also load as null.
        File.WriteAllBytes(path, new byte[] { 0xC1, 0x00, 0x13 });
        Assert.Null(SaveSystem.Load(path));
        File.Delete(path);
    }
}
