/*
 * Checks two string readers from BinaryReaderExtensions over in-memory byte streams: one takes a
 * 32-bit character count and then uses only the bytes those characters need, and the other reads
 * UTF-16 text up to a zero character.
 */
namespace BRAVIFEN.BattleLab.Client.Tests;

using System.Text;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
using Xunit;

public class BinaryReaderExtensionsTests
{
    private static BinaryReader Reader(params byte[][] parts) => new(new MemoryStream(parts.SelectMany(p => p).ToArray()));

    [Fact]
    public void CharLengthPrefixedStringRewindsTheBytesItDidNotUse()
    {
        // The stream holds a count of zero, a count of three and six UTF-8 bytes, so the calls
        // give "" and then "abc", and the next byte must still be 'd' for later reads.
        using var reader = Reader(BitConverter.GetBytes(0u), BitConverter.GetBytes(3u), Encoding.UTF8.GetBytes("abcdef"));

        Assert.Equal("", BinaryReaderExtensions.ReadCharLengthPrefixedString(reader, Encoding.UTF8));
        Assert.Equal("abc", BinaryReaderExtensions.ReadCharLengthPrefixedString(reader, Encoding.UTF8));
        Assert.Equal((byte)'d', reader.ReadByte());
    }

    [Fact]
    public void CharLengthPrefixedStringThrowsWhenTheStreamEndsEarly()
    {
        // A count of five UTF-16 characters needs ten bytes, but only four follow the count.
        using var reader = Reader(BitConverter.GetBytes(5u), Encoding.Unicode.GetBytes("ab"));

        Assert.Throws<InvalidDataException>(() => BinaryReaderExtensions.ReadCharLengthPrefixedString(reader, Encoding.Unicode));
    }

    [Fact]
    public void NullTerminatedUnicodeStringStopsAtTheTerminator()
    {
        using var reader = Reader(Encoding.Unicode.GetBytes("Map\0Title\0"), [0x41]);

        Assert.Equal("Map", BinaryReaderExtensions.ReadNullTerminatedUnicodeString(reader));
        Assert.Equal("Title", BinaryReaderExtensions.ReadNullTerminatedUnicodeString(reader));
        // Only the single byte 0x41 is left, too short for a UTF-16 character, so the read ends
        // the string and gives "" without throwing.
        Assert.Equal("", BinaryReaderExtensions.ReadNullTerminatedUnicodeString(reader));
    }
}
