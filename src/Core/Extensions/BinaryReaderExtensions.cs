namespace BRAVIFEN.BattleLab.Client.Core.Extensions;

using System;
using System.IO;
using System.Text;

internal static class BinaryReaderExtensions
{
    /// <summary>
    /// Reads UTF-16LE two bytes at a time until a zero char or end of stream. The terminator is
    /// consumed but not returned. A trailing odd byte is read and dropped.
    /// </summary>
    public static string ReadNullTerminatedUnicodeString(BinaryReader reader)
    {
        var result = new StringBuilder();

        while (true)
        {
            var charBytes = reader.ReadBytes(sizeof(char) / sizeof(byte));
            if (charBytes.Length < sizeof(char) / sizeof(byte))
            {
                break;
            }
            // Each 2-byte unit is decoded on its own, so a surrogate pair comes out as two
            // replacement characters.
            var character = Encoding.Unicode.GetString(charBytes);
            if (character == '\0'.ToString())
            {
                break;
            }
            result.Append(character);
        }

        return result.ToString();
    }

    /// <summary>
    /// Format: a uint32 character count (characters, not bytes), then the encoded text. The code
    /// reads the maximum possible byte count in one go and seeks back over the bytes it did not
    /// need.
    /// </summary>
    public static string ReadCharLengthPrefixedString(BinaryReader reader, Encoding encoding)
    {
        // Rewinding the unconsumed bytes requires a seekable stream.
        if (!reader.BaseStream.CanSeek)
        {
            throw new InvalidOperationException("Stream must support seeking for rewind.");
        }

        // 1. Read the uint length header (4 bytes).
        uint totalCharsToDecode = reader.ReadUInt32();
        // An empty string has no bytes to read, and the decoder cannot convert into an empty buffer.
        if (totalCharsToDecode == 0)
        {
            return string.Empty;
        }

        // 2. Prepare to read all bytes that comprise totalCharsToDecode chars.
        var decoder = encoding.GetDecoder();

        // Figure out how many bytes we need to read up-front:
        int maxBytes = encoding.GetMaxByteCount((int)totalCharsToDecode);

        // Make sure we don't exceed the actual stream length.
        long byteArrayLen = Math.Min(maxBytes, reader.BaseStream.Length - reader.BaseStream.Position);

        // Read that many bytes at once.
        var byteBuffer = reader.ReadBytes((int)byteArrayLen);

        // We'll allocate a char buffer that’s exactly as large as totalCharsToDecode.
        var charBuffer = new char[totalCharsToDecode];

        // 3. Decode from byteBuffer into charBuffer, noting how many bytes we used.
        decoder.Convert(
            bytes: byteBuffer,
            byteIndex: 0,
            byteCount: byteBuffer.Length,
            chars: charBuffer,
            charIndex: 0,
            charCount: charBuffer.Length,
            flush: true,
            bytesUsed: out int bytesUsed,
            charsUsed: out int charsUsed,
            completed: out _
        );

        // 4. Fail if fewer characters than announced could be decoded.
        if (charsUsed != totalCharsToDecode)
        {
            // Happens when the stream ends before the announced number of characters is decoded.
            throw new InvalidDataException($"Expected {totalCharsToDecode} chars, but decoded {charsUsed}.");
        }

        // 5. Now seek the stream backward by however many bytes remain unconsumed.
        int bytesRemaining = byteBuffer.Length - bytesUsed;
        // Example: UTF-8 "abc" has a count of 3 and a max byte count of (3+1)*3 = 12. Up to 12
        // bytes are read, 3 are used, and the stream seeks back 9.
        if (bytesRemaining > 0)
        {
            // Rewind the stream so subsequent reads line up exactly.
            reader.BaseStream.Seek(-bytesRemaining, SeekOrigin.Current);
        }

        // 6. Finally, create a string from the decoded chars and return.
        return new string(charBuffer);
    }
}
