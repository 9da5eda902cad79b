/*
 * Keeps, for each shared-memory name, a table of 128 areas, each holding (equipment ID, UID,
 * process ID), in a file under the temp folder, so client processes on this PC can see which UID
 * each piece of equipment already uses. Every public method goes through Update, which locks the
 * file exclusively, reads it into an int[128,3] array, runs a lambda on that array and writes the
 * whole array back, even for a plain search. Read clears any area whose owning process has ended,
 * so those areas count as empty and the write-back purges them. Concurrent callers take turns on
 * the exclusive file lock and retry while it is held.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 共有メモリ (この PC のクライアントプロセスが共有する、共有メモリ名ごとのエリア番号→機器 ID・UID の表)
    /// </summary>
    /// <remarks>
    /// 共有メモリ名ごとに一時フォルダのファイル 1 つを排他で読み書きする。
    /// 1 エリアは (機器 ID, UID, プロセス ID)。終了したプロセスのエリアは空とみなす。
    /// </remarks>
    public static class SharedMemoryComponent
    {
        #region private field

        /// <summary>エリア数</summary>
        private const int AREA_COUNT = 128;
        /// <summary>1 エリアのバイト数</summary>
        private const int AREA_SIZE = 12;

        #endregion

        #region public method

        /// <summary>
        /// エリアに機器の UID を設定する (UID 0 でエリアを空ける)
        /// </summary>
        public static void EquipmentIDProcPartSet(SharedMemoryName name, int equipmentId, int areaNo, int uid)
        {
            // The area number is not range-checked: a value outside 0 to 127 throws
            // IndexOutOfRangeException inside the lambda, which Update does not retry, and the
            // file is left as it was because nothing has been truncated yet.
            Update(name, areas =>
            {
                // UID 0 clears the equipment ID and process ID too, so the area looks like a new,
                // unused one.
                if (uid == 0)
                {
                    areas[areaNo, 0] = 0;
                    areas[areaNo, 1] = 0;
                    areas[areaNo, 2] = 0;
                }
                else
                {
                    areas[areaNo, 0] = equipmentId;
                    areas[areaNo, 1] = uid;
                    // Storing the current process ID lets Read drop this entry automatically once
                    // this process has exited.
                    areas[areaNo, 2] = Process.GetCurrentProcess().Id;
                }
                return 0;
            });
        }

        /// <summary>
        /// 機器の UID を探す
        /// </summary>
        /// <returns>使用中の UID (無ければ 0)</returns>
        public static int EquipmentIDSearch(SharedMemoryName name, int equipmentId)
        {
            return Update(name, areas =>
            {
                for (int i = 0; i < AREA_COUNT; i++)
                {
                    // The UID test keeps empty areas from matching, which matters for equipment ID
                    // 0 because cleared areas also hold equipment 0; when several areas match, the
                    // lowest area number wins.
                    if (areas[i, 0] == equipmentId && areas[i, 1] != 0)
                    {
                        return areas[i, 1];
                    }
                }
                return 0;
            });
        }

        /// <summary>
        /// 機器の UID を探す (配信先の指定つき。UID の置き場所は配信先によらない)
        /// </summary>
        /// <param name="name">共有メモリ名</param>
        /// <param name="equipmentId">機器 ID</param>
        /// <param name="cameraDelivery">カメラ配信か</param>
        public static int EquipmentIDSearch(SharedMemoryName name, int equipmentId, bool cameraDelivery)
        {
            return EquipmentIDSearch(name, equipmentId);
        }

        /// <summary>
        /// 機器の UID を探す (EquipmentIDSearch と同じ)
        /// </summary>
        public static int EquipmentIDSearchNew(SharedMemoryName name, int equipmentId, bool cameraDelivery)
        {
            return EquipmentIDSearch(name, equipmentId, cameraDelivery);
        }

        /// <summary>
        /// 機器を使っているエリアの数
        /// </summary>
        public static int EquipmentIDSearchCount(SharedMemoryName name, int equipmentId)
        {
            return Update(name, areas =>
            {
                int count = 0;
                for (int i = 0; i < AREA_COUNT; i++)
                {
                    // For example, if two processes each show equipment 5 in areas 3 and 10, the
                    // count is 2.
                    if (areas[i, 0] == equipmentId && areas[i, 1] != 0)
                    {
                        count++;
                    }
                }
                return count;
            });
        }

        /// <summary>
        /// UID を解放してよいか (どの共有メモリにも、機器のその UID を使うエリアが無い)
        /// </summary>
        public static bool CheckUIDSearchMemory(string uid, int equipmentId)
        {
            int value;
            // A UID that is not a number can never be stored in an area, so it is always free to
            // release.
            if (!int.TryParse(uid, out value))
            {
                return true;
            }
            // Each name's file is locked and checked in turn, not all at once, and the search
            // stops at the first file that still uses the UID.
            foreach (SharedMemoryName name in Enum.GetValues(typeof(SharedMemoryName)))
            {
                int found = Update(name, areas =>
                {
                    for (int i = 0; i < AREA_COUNT; i++)
                    {
                        if (areas[i, 0] == equipmentId && areas[i, 1] == value)
                        {
                            return 1;
                        }
                    }
                    return 0;
                });
                if (found != 0)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region private method

        /// <summary>
        /// 共有メモリを排他で開き、処理して書き戻す
        /// </summary>
        private static int Update(SharedMemoryName name, Func<int[,], int> action)
        {
            string folder = Path.Combine(Path.GetTempPath(), "Lorvolin", "Asx", "SharedMemory");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".bin");
            for (int retry = 0; ; retry++)
            {
                try
                {
                    // FileShare.None is the lock: a second open fails with IOException until the
                    // first closes. OpenOrCreate makes an empty file the first time, which Read
                    // turns into an all-empty table.
                    using (FileStream stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        int[,] areas = Read(stream);
                        int result = action(areas);
                        // Read left the position at 0, and truncating first means the file always
                        // ends up exactly 128 × 12 = 1536 bytes.
                        stream.SetLength(0);
                        BinaryWriter writer = new BinaryWriter(stream);
                        for (int i = 0; i < AREA_COUNT; i++)
                        {
                            writer.Write(areas[i, 0]);
                            writer.Write(areas[i, 1]);
                            writer.Write(areas[i, 2]);
                        }
                        writer.Flush();
                        return result;
                    }
                }
                catch (IOException)
                {
                    // Up to 101 attempts, 10 ms apart (about a second in all), before the
                    // IOException is rethrown; an IOException during the write also re-runs the
                    // action on a fresh read.
                    if (retry >= 100)
                    {
                        throw;
                    }
                    Thread.Sleep(10);
                }
            }
        }

        private static int[,] Read(FileStream stream)
        {
            int[,] areas = new int[AREA_COUNT, 3];
            // A file shorter than 1536 bytes, such as a new one, counts as all empty; only the
            // first 1536 bytes of a longer file are read.
            if (stream.Length < AREA_COUNT * AREA_SIZE)
            {
                return areas;
            }
            BinaryReader reader = new BinaryReader(stream);
            for (int i = 0; i < AREA_COUNT; i++)
            {
                areas[i, 0] = reader.ReadInt32();
                areas[i, 1] = reader.ReadInt32();
                areas[i, 2] = reader.ReadInt32();
                if (areas[i, 1] != 0 && !IsAlive(areas[i, 2]))
                {
                    areas[i, 0] = 0;
                    areas[i, 1] = 0;
                    areas[i, 2] = 0;
                }
            }
            // Rewinding here lets Update rewrite the file from offset 0.
            stream.Position = 0;
            return areas;
        }

        /// <summary>
        /// This goes by process ID only, so an ID reused by an unrelated process counts as alive.
        /// </summary>
        private static bool IsAlive(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Win32Exception)
            {
                // 参照できない (他ユーザーの) プロセスは動いている
                return true;
            }
        }

        #endregion
    }
}
