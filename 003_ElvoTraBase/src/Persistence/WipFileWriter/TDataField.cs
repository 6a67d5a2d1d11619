/*
 * Serializes 2-D integer or float arrays into a tagged stream. Each public save method turns its
 * array into raw bytes and passes them to one private writer. That writer opens a list tag named
 * after the data kind, writes Dimension, DataType, Ranges and a Data byte tag inside it, then
 * closes the inner tag before the outer one. DataFieldKindToSize gives the byte width of each
 * kind.
 */
using System;
using System.IO;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
    class TDataField
    {
        /// <summary>
        /// Byte width per element; any kind not listed throws.
        /// </summary>
        public static int DataFieldKindToSize(TDataFieldKind aKind)
        {
            switch (aKind)
            {
                case TDataFieldKind.dfkInt:
                    return 4;
                case TDataFieldKind.dfkSmallInt:
                    return 2;
                case TDataFieldKind.dfkWord:
                    return 2;
                case TDataFieldKind.dfkBoolean:
                    return 1;
                case TDataFieldKind.dfkFloat:
                    return 4;
                default:
                    throw new Exception("Case not implemented");
            }
        }

        public static void SaveBitmapDataFieldToTagFile(Stream aStream, int aSizeX, int aSizeY, Int32[] aData)
        {
            // BlockCopy copies the array's memory as bytes in machine byte order, 4 bytes per
            // Int32, e.g. 3 elements give 12 bytes.
            byte[] byte_data = new byte[aData.Length * 4];
            System.Buffer.BlockCopy(aData, 0, byte_data, 0, byte_data.Length);
            saveDataFieldToTagFile(aStream, "BitmapData", aSizeX, aSizeY, 1, TDataFieldKind.dfkInt, byte_data);
        }

        public static void SaveImageDataFieldToTagFile(Stream aStream, int aSizeX, int aSizeY, float[] aData)
        {
            byte[] byte_data = new byte[aData.Length * 4];
            System.Buffer.BlockCopy(aData, 0, byte_data, 0, byte_data.Length);
            saveDataFieldToTagFile(aStream, "ImageData", aSizeX, aSizeY, 1, TDataFieldKind.dfkFloat, byte_data);
        }

        public static void SaveGraphDataFieldToTagFile(Stream aStream, int aSizeX, int aSizeY, int aSizeGraph, float[] aData)
        {
            byte[] byte_data = new byte[aData.Length * 4];
            System.Buffer.BlockCopy(aData, 0, byte_data, 0, byte_data.Length);
            saveDataFieldToTagFile(aStream, "GraphData", aSizeX, aSizeY, aSizeGraph, TDataFieldKind.dfkFloat, byte_data);
        }

        private static void saveDataFieldToTagFile(Stream aStream, string aTagName, int aSizeX, int aSizeY, int aSizeGraph, TDataFieldKind aFieldKind, byte[] aData)
        {
            
                TagControl tag = new TagControl();
                tag.WriteTag(aStream, aTagName, TagKind.TagList);
                TagControl chtag = new TagControl();
                chtag.SaveIntTag(aStream, "Dimension", 2);
                // The enum's integer value is written, so renumbering TDataFieldKind changes the
                // file content.
                chtag.SaveIntTag(aStream, "DataType", (int)aFieldKind);
                // Rows come first, then the row width; graph data widens each row by aSizeGraph,
                // e.g. X 10, Y 5, graph 3 gives {5, 30}.
                Int32[] ranges = { aSizeY, aSizeX * aSizeGraph };
                chtag.SaveIntTag(aStream, "Ranges", ranges);
                chtag.WriteTag(aStream, "Data", TagKind.Byte);
                TagContentSaver.SaveByteToFile(aStream, aData, aData.Length);
                // Data must be closed before the outer list tag, mirroring the order in which they
                // were opened.
                chtag.CloseWriteTag(aStream);
                tag.CloseWriteTag(aStream);
                
        }
    }
}
