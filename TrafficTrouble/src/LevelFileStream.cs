/*
 * Opens a bundled level file and reads its first byte as the format version, so callers get the
 * stream positioned just after it. The overloads turn a grid or a difficulty and number into a
 * file name.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using TrafficTrouble.Core;

namespace TrafficTrouble {
    public class LevelFileStream : IDisposable {
        public Stream FileStream { get; private set; }
        public Byte FormatVersion { get; private set; }

        public LevelFileStream(Stream stream, Byte formatVersion) {
            FileStream = stream;
            FormatVersion = formatVersion;
        }

        public static LevelFileStream GetLevelStream(Grid level) {
            return GetLevelStream(level.Difficulty, level.Number);
        }

        public static LevelFileStream GetLevelStream(LevelDifficulty difficulty, int number) {
            // The enum's name is used twice, so difficulty Easy with number 3 opens
            // "Levels/Easy/Easy3.ttl".
            return GetLevelStream(difficulty + "/" + difficulty + number);
        }

        public static LevelFileStream GetLevelStream(String levelFileName) {
            Stream stream = TitleContainer.OpenStream("Levels/" + levelFileName + ".ttl");
            // On an empty stream ReadByte returns -1, which the cast turns into 255.
            Byte formatVersion = (Byte)stream.ReadByte();
            return new LevelFileStream(stream, formatVersion);
        }

        public void Dispose() {
            FileStream.Dispose();
        }
    }
}
