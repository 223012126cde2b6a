// Stand-in for the ImagesGui file properties reader: reads the asked properties of a file, its size, modification
// date and permissions, and an image's dimensions from its header.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

using PlasticGui;

namespace ImagesGui.ItemPreview.Readers
{
    [Flags]
    public enum FileProperties
    {
        DisplayResolution = 1,
        Size = 2,
        ModificationDate = 4,
        Permissions = 8
    }

    public class FilePropertiesReader
    {
        public FilePropertiesReader(FileProperties properties)
        {
            mProperties = properties;
        }

        public string GetFileSystemEntryProperties(string path, bool bIsDirectory)
        {
            if (bIsDirectory || !File.Exists(path))
                return string.Empty;

            List<string> result = new List<string>();

            if (mProperties.HasFlag(FileProperties.Size))
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.SizeLabel, new FileInfo(path).Length));

            if (mProperties.HasFlag(FileProperties.ModificationDate))
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.DateLabel, File.GetLastWriteTime(path)));

            if (mProperties.HasFlag(FileProperties.Permissions))
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.Permissions, GetPermissions(path)));

            if (mProperties.HasFlag(FileProperties.DisplayResolution))
                AddDisplayResolution(path, result);

            return string.Join(Environment.NewLine, result);
        }

        static void AddDisplayResolution(string path, List<string> properties)
        {
            (int Width, int Height)? dimensions;
            using (FileStream stream = File.OpenRead(path))
                dimensions = ReadDimensions(stream);

            if (dimensions == null)
                return;

            properties.Add(ImagesLocalization.GetString(
                ImagesLocalization.Name.DisplayResolution,
                string.Format("{0} x {1}", dimensions.Value.Width, dimensions.Value.Height)));
        }

        static string GetPermissions(string path)
        {
            if (OperatingSystem.IsWindows())
                return File.GetAttributes(path).ToString();

            return File.GetUnixFileMode(path).ToString();
        }

        static (int, int)? ReadDimensions(Stream stream)
        {
            byte[] header = new byte[HEADER_SIZE];
            int read = stream.ReadAtLeast(header, HEADER_SIZE, false);
            ReadOnlySpan<byte> bytes = header.AsSpan(0, read);

            if (read == HEADER_SIZE && bytes.StartsWith(mPngSignature))
                return (BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(16)),
                    BinaryPrimitives.ReadInt32BigEndian(bytes.Slice(20)));

            if (read == HEADER_SIZE && bytes.StartsWith("GIF8"u8))
                return (BinaryPrimitives.ReadUInt16LittleEndian(bytes.Slice(6)),
                    BinaryPrimitives.ReadUInt16LittleEndian(bytes.Slice(8)));

            if (read == HEADER_SIZE && bytes.StartsWith("BM"u8))
                return (BinaryPrimitives.ReadInt32LittleEndian(bytes.Slice(18)),
                    Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(bytes.Slice(22))));

            if (read >= 2 && bytes[0] == 0xFF && bytes[1] == 0xD8)
                return ReadJpegDimensions(stream);

            return null;
        }

        static (int, int)? ReadJpegDimensions(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            stream.Position = 2;

            while (stream.Position + JPEG_FRAME_HEADER_SIZE <= stream.Length)
            {
                if (reader.ReadByte() != 0xFF)
                    return null;

                byte marker = reader.ReadByte();
                if (marker == 0xFF)
                {
                    stream.Position--;
                    continue;
                }

                int length = ReadBigEndian(reader);

                if (IsStartOfFrame(marker))
                {
                    reader.ReadByte();
                    int height = ReadBigEndian(reader);
                    return (ReadBigEndian(reader), height);
                }

                stream.Position += length - 2;
            }

            return null;
        }

        static int ReadBigEndian(BinaryReader reader)
        {
            return BinaryPrimitives.ReverseEndianness(reader.ReadUInt16());
        }

        static bool IsStartOfFrame(byte marker)
        {
            return marker >= 0xC0 && marker <= 0xCF &&
                marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
        }

        readonly FileProperties mProperties;

        static readonly byte[] mPngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        const int HEADER_SIZE = 26;
        const int JPEG_FRAME_HEADER_SIZE = 9;
    }
}
