/*
 * Reads replay files into display models and can write a repaired copy of a damaged one. FromFile
 * reads the header in file order and rejects the file when either magic check fails or any read
 * throws. It then jumps to the end of the file to read the footer's frame count, which becomes the
 * duration shown in MatchInfoCaption. TryRepairSelf walks the same header layout again, copying
 * bytes into a buffer. It then copies chunks until it reaches the footer marker or the first
 * broken chunk, rebuilds the footer when needed, and saves the result beside the original file.
 * Both paths use GetFinalTimeCodeFromLastBytes to validate the footer.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Extensions;
using static BRAVIFEN.BattleLab.Client.Core.Extensions.BinaryReaderExtensions;

namespace BRAVIFEN.BattleLab.Client.MVVM.Models;

/// <summary>
/// Holds only display strings derived at load time, plus the source path. The public parameterless
/// constructor leaves every string empty and HasCommentator false.
/// </summary>
public record Replay
{
    // The names of these provide important context, they will be used in the view and serve a functional purpose other than naming
    public string Name { get; } = "";
    public string ModName { get; } = "";
    public string ModVersion { get; } = "";
    public string GameVersion { get; } = "";
    public string DatePlayed { get; } = "";
    /// <summary>
    /// The setter is private so that TryRepairSelf can drop the corrupt marker after writing a
    /// repaired copy.
    /// </summary>
    public string MatchInfoCaption { get; private set; } = "";
    public string Title { get; } = "";
    public string MapName { get; } = "";
    public string Players { get; } = "";
    public string Description { get; } = "";
    public string FilePath { get; } = "";

    public bool HasCommentator { get; }
    public Replay() { }

    // This is something along the lines of a model factory method
    private Replay(dynamic replayData)
    {
        // These members are bound at runtime, so each name read here must exist on the anonymous
        // object built in FromFile. A missing name throws inside FromFile's try, and that call
        // then returns null.
        Name = replayData.Name;
        ModName = replayData.ModName;
        ModVersion = replayData.ModVersion;
        GameVersion = replayData.GameVersion;
        DatePlayed = replayData.DatePlayed;
        MatchInfoCaption = replayData.MatchInfoCaption;
        Title = replayData.Title;
        Description = replayData.Description;
        MapName = replayData.MapName;
        Players = replayData.Players;
        FilePath = replayData.FilePath;
        HasCommentator = replayData.HasCommentator;
    }
    /// <summary>
    /// The path is wrapped in quotes so a path with spaces stays one argument, e.g. -replayGame
    /// "C:\My Replays\a.rep".
    /// </summary>
    public string ToArg() => @$"-replayGame ""{FilePath}""";

    /// <summary>
    /// Returns null instead of throwing for any file it cannot parse: a wrong magic, a short read
    /// past the end, or an error in formatting. Every field is read strictly in file order, because
    /// each read advances the shared reader.
    /// </summary>
    public static Replay? FromFile(string filePath, ReplayConfig replayConfig, ClientConfig clientConfig)
    {
        try
        {
            // It is important that this all be done in a single using because it doesnt seem to be thread safe otherwise
            // It will still manage to read in the next byte if its the only reader or possibly if its started first
            // But if its running in parallel then it will appear to only find the first file as it waits for the
            // other thread to be done with the FileStream
            using var fs = File.OpenRead(filePath);
            using var reader = new BinaryReader(fs, Encoding.UTF8);
            // A file shorter than the magic yields fewer bytes, so the comparison fails and null
            // is returned.
            if (Encoding.ASCII.GetString(reader.ReadBytes(replayConfig.HeaderMagic.Length)) != replayConfig.HeaderMagic) return null;

            // Parse Header
            var GameHeaderChunk = new
            {
                ReplayType = (ReplayTypes)reader.ReadByte(),
                GameVersion = new
                {
                    Major = reader.ReadUInt32(),
                    Minor = reader.ReadUInt32(),
                    BuildMajor = reader.ReadUInt32(),
                    BuildMinor = reader.ReadUInt32()
                },
                ReplayFormatVersion = reader.ReadByte(),
                EncounteredErrorSaving = reader.ReadByte()
            };

            // Players holds count entries, and one more entry, LastPlayer, always follows them.
            // The Players text built below counts and names only the list, not LastPlayer. Only
            // OnlineOrNetwork replays carry the extra per-player byte, so reading it for any other
            // type would shift every later field.
            var matchDescription = new
            {
                MapName = ReadNullTerminatedUnicodeString(reader),
                Title = ReadNullTerminatedUnicodeString(reader),
                Description = ReadNullTerminatedUnicodeString(reader),
                SaveDescription = ReadNullTerminatedUnicodeString(reader),
                Players = Enumerable.Range(0, reader.ReadByte()).Select(d =>
                    new
                    {
                        DataSize = reader.ReadUInt32(),
                        Name = ReadNullTerminatedUnicodeString(reader),
                        PublicStatusFlag = GameHeaderChunk.ReplayType switch
                        {
                            ReplayTypes.OnlineOrNetwork => (byte?)reader.ReadByte(),
                            _ => null,
                        }
                    }
                ).ToList(),
                LastPlayer = new
                {
                    DataSize = reader.ReadUInt32(),
                    Name = ReadNullTerminatedUnicodeString(reader),
                    PublicStatusFlag = GameHeaderChunk.ReplayType switch
                    {
                        ReplayTypes.OnlineOrNetwork => (byte?)reader.ReadByte(),
                        _ => null,
                    }
                }
            };
            // headerLength is read before the second magic and reused later only as a stored
            // field.
            var headerLength = reader.ReadUInt32();
            var MagicFlag = ReadCharLengthPrefixedString(reader, Encoding.ASCII);
            // This second magic must match exactly, including its trailing null, or the file is
            // rejected.
            if (MagicFlag != "CNC3RPL\0") return null;
            // Only Major and Minor are compared, so build numbers never affect whether mod info is
            // read.
            var gameVersion = new Version((int)GameHeaderChunk.GameVersion.Major, (int)GameHeaderChunk.GameVersion.Minor);
            // Newer files carry 22 ASCII bytes of mod info. Splitting on nulls and dropping empty
            // pieces turns "MyMod\0\0v2\0..." into ["MyMod", "v2"]. Older files split an empty
            // string into no entries.
            var modInfo = (gameVersion < Version.Parse(replayConfig.MinimumVersionWithModInfo) ? "" : Encoding.ASCII.GetString(reader.ReadBytes(22)))
                .Split('\0', StringSplitOptions.RemoveEmptyEntries);
            // When a piece is missing, the client's short name and the Major.Minor game version
            // are used instead, e.g. "1.9".
            var modData = new
            {
                Name = modInfo.ElementAtOrDefault(0) ?? clientConfig.ShortName,
                Version = modInfo.ElementAtOrDefault(1) ?? gameVersion.ToString()
            };

            // These fields are read mainly to advance past them. Of these, only MatchInfo and
            // UTCTimestamp feed the model.
            var headerFieldBlock = new
            {
                HeaderLength = headerLength,
                Unknown = reader.ReadUInt32(),
                NullPadding = reader.ReadBytes(replayConfig.NullPaddingLength),
                GameVersion = ReadCharLengthPrefixedString(reader, Encoding.ASCII),
                NumberOfLocalPlayer = reader.ReadByte(),
                TimePlayedSinceFriday = reader.ReadUInt64(),
                MatchInfo = ReadCharLengthPrefixedString(reader, Encoding.Unicode),
                Unknown2 = Enumerable.Range(0, 8).Select(r => reader.ReadUInt16()).ToList(),
                ModList = ReadCharLengthPrefixedString(reader, Encoding.ASCII),
                UTCTimestamp = reader.ReadUInt32(),
                ChunkTerminator = reader.ReadByte(),
                EndingData = reader.ReadBytes(replayConfig.EndingDataLength)
            };
            // The footer is found by seeking from the end, so this must come after all header
            // reads. A timestamp of 0 gives an empty DatePlayed. Otherwise it is shown in local
            // time as yyyy/MM/dd HH:mm:ss. A null time code puts !!!CORRUPT!!! in the caption's
            // brackets instead of hh:mm:ss. HasCommentator is set only when MatchInfo contains
            // ":Hpost Commentator".
            var finalTimeCode = GetFinalTimeCodeFromLastBytes(reader, replayConfig);
            // Finalize the Model
            return new Replay(new
            {
                FilePath = filePath,
                Name = Path.GetFileNameWithoutExtension(filePath),
                ModName = modData.Name,
                ModVersion = modData.Version,
                GameVersion = $"{GameHeaderChunk.GameVersion.Major}.{GameHeaderChunk.GameVersion.Minor}",
                DatePlayed = headerFieldBlock.UTCTimestamp <= 0
                    ? ""
                    : DateTimeOffset.FromUnixTimeSeconds(headerFieldBlock.UTCTimestamp).ToLocalTime().DateTime.ToString("yyyy/MM/dd HH:mm:ss"),
                MatchInfoCaption = $"{Application.Current.TryFindResource("GAMEBROWSER.MATCHINFO")} " +
                                    $"[{(!finalTimeCode.HasValue ? "!!!CORRUPT!!!" : $"{finalTimeCode:hh\\:mm\\:ss}")}]",
                Players = $"{matchDescription.Players.Count} [{string.Join(", ", matchDescription.Players.Select(p => p.Name))}]",
                Title = matchDescription.Title,
                Description = matchDescription.Description,
                MapName = matchDescription.MapName,
                HasCommentator = headerFieldBlock.MatchInfo.Contains(":Hpost Commentator"),
            });
        }
        catch (Exception)
        {
            // Must be corrupt or not be a replay at all, do nothing
            return null;
        }
    }

    /// <summary>
    /// Reads the footer that sits at the end of the file and returns its frame count as a duration,
    /// or null if the footer does not validate. The reader's position is left wherever the reads
    /// stop.
    /// </summary>
    private static TimeSpan? GetFinalTimeCodeFromLastBytes(BinaryReader reader, ReplayConfig config)
    {
        var magic = new byte[] { 0xFF, 0xFF, 0xFF, 0x7F };
        // This seek and read are outside the try, so a file shorter than 4 bytes throws to the
        // caller instead of returning null.
        reader.BaseStream.Seek(-4, SeekOrigin.End);
        var footerLen = reader.ReadUInt32();

        try
        {
            // The last four bytes hold the footer length excluding the 4-byte marker. With a
            // footer magic of M characters and R bytes after the frame count, the footer length is
            // M + 4 + R, and seeking back that plus 4 lands on the marker.
            var footerStart = footerLen + magic.Length;
            reader.BaseStream.Seek(-footerStart, SeekOrigin.End);

            if (!reader.ReadBytes(magic.Length).SequenceEqual(magic) ||
                !reader.ReadChars(config.FooterMagic.Length).SequenceEqual(config.FooterMagic)) return null;

            // Everything after the frame count up to the end, including the trailing length
            // itself, is kept so that the length can be checked against it.
            var totalFrames = reader.ReadInt32();
            var footerBytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
            if (footerBytes.Length < 4) return null;
            var offset = BitConverter.ToUInt32(footerBytes, footerBytes.Length - 4);
            // Checks the same relation traced above: stored length minus M minus 4 must equal R.
            if ((long)offset - config.FooterMagic.Length - 4 != footerBytes.Length) return null;

            // Integer division assumes 15 frames per second and drops partial seconds, e.g. 9007
            // frames gives 600 s, shown as 00:10:00.
            return TimeSpan.FromSeconds(totalFrames / 15);
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Writes a repaired copy next to the original and returns true. It returns false if the header
    /// itself cannot be copied. Damage after the header is handled by keeping only complete chunks
    /// and rebuilding the footer.
    /// </summary>
    public bool TryRepairSelf(ReplayConfig replayConfig)
    {
        // Throws on mismatch so that the outer catch aborts the repair before anything is written.
        byte[] ReadAndCheckMagic(BinaryReader reader, string magic)
        {
            var expectedBytes = Encoding.ASCII.GetBytes(magic);
            var actualBytes = reader.ReadBytes(expectedBytes.Length);
            if (!actualBytes.SequenceEqual(expectedBytes))
                throw new InvalidOperationException("Magic mismatch");
            return actualBytes;
        }

        // Converts running out of data into an exception, which the chunk loop treats as the point
        // of failure.
        byte CopyByte(BinaryReader reader)
        {
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                throw new InvalidOperationException("Unexpected end of data");
            return reader.ReadByte();
        }

        void CopyFixed(BinaryReader reader, List<byte> buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer.Add(CopyByte(reader));
            }
        }

        // Reads UTF-16 code units two bytes at a time until a 00 00 pair. The terminator is
        // consumed but not returned, so callers append "\0" when re-encoding.
        string ReadNullTerminatedWideString(BinaryReader reader)
        {
            var bytes = new List<byte>();
            while (true)
            {
                byte b1 = reader.ReadByte();
                byte b2 = reader.ReadByte();
                if (b1 == 0 && b2 == 0)
                    break;
                bytes.Add(b1);
                bytes.Add(b2);
            }
            return Encoding.Unicode.GetString(bytes.ToArray());
        }

        void CopyWideStringAsByteArray(string str, List<byte> buffer)
        {
            var converted = Encoding.Unicode.GetBytes(str);
            buffer.AddRange(converted);
        }

        // Reads little-endian bytes through CopyByte so that a truncated value raises the same
        // end-of-data error.
        uint CopyUInt32(BinaryReader reader)
        {
            var bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = CopyByte(reader);
            }
            return BitConverter.ToUInt32(bytes, 0);
        }

        try
        {
            var outputBuffer = new List<byte>();

            // The file is opened without sharing, so the repair fails and returns false if another
            // reader holds it open.
            using (var fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var reader = new BinaryReader(fileStream, Encoding.UTF8))
            {
                outputBuffer.AddRange(ReadAndCheckMagic(reader, replayConfig.HeaderMagic));
                byte replayType = CopyByte(reader);
                outputBuffer.Add(replayType);
                // The 18 bytes are the four 4-byte version parts plus the format-version and error
                // bytes that FromFile reads.
                int headerSkip = 18;
                CopyFixed(reader, outputBuffer, headerSkip);

                // Read 4 wide strings.
                for (int i = 0; i < 4; i++)
                {
                    var s = ReadNullTerminatedWideString(reader);
                    CopyWideStringAsByteArray(s + "\0", outputBuffer);
                }

                byte playerCount = CopyByte(reader);
                outputBuffer.Add(playerCount);
                // Runs playerCount + 1 times to include the trailing LastPlayer entry that
                // FromFile reads separately.
                for (int i = 0; i < playerCount + 1; i++)
                {
                    CopyFixed(reader, outputBuffer, 4);
                    var wstr = ReadNullTerminatedWideString(reader);
                    CopyWideStringAsByteArray(wstr + "\0", outputBuffer);
                    // An entry carries one more byte only in an online or network replay, as in
                    // FromFile.
                    if (replayType == (byte)ReplayTypes.OnlineOrNetwork)
                        outputBuffer.Add(CopyByte(reader));
                }

                uint headerLength = CopyUInt32(reader);
                outputBuffer.AddRange(BitConverter.GetBytes(headerLength));
                CopyFixed(reader, outputBuffer, 4);

                outputBuffer.AddRange(ReadAndCheckMagic(reader, "CNC3RPL\0"));
                // headerLength counts the 8 magic bytes, so a length of 300 copies 292 more bytes.
                CopyFixed(reader, outputBuffer, (int)headerLength - 8);

                byte[] currentMagicBytes = new byte[4];
                var expectedTerminator = new byte[] { 0xFF, 0xFF, 0xFF, 0x7F };

                // Loop until we reach the expected terminator sequence.
                try
                {
                    // Each chunk is built in its own list and added to the output only after its
                    // zero trailer checks out, so a truncated or malformed chunk is dropped whole.
                    // currentMagicBytes then holds the first 4 bytes of the last complete chunk,
                    // or zeros if there was none.
                    while (true)
                    {
                        var block = new List<byte>();
                        var potentialTerminator = new List<byte>(4);
                        CopyFixed(reader, potentialTerminator, potentialTerminator.Capacity);
                        if (potentialTerminator.SequenceEqual(expectedTerminator))
                            break;

                        block.AddRange(potentialTerminator);
                        block.Add(CopyByte(reader));
                        uint blockLength = CopyUInt32(reader);
                        block.AddRange(BitConverter.GetBytes(blockLength));
                        CopyFixed(reader, block, (int)blockLength);
                        block.AddRange(ReadAndCheckMagic(reader, "\0\0\0\0"));
                        currentMagicBytes = potentialTerminator.ToArray();
                        outputBuffer.AddRange(block);
                    }
                    var footer = new List<byte>();
                    footer.AddRange(expectedTerminator);
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        footer.Add(CopyByte(reader));
                    }

                    // The footer is kept only if it validates. A null result throws into the catch
                    // below, which replaces the footer.
                    var finalTimeCode = GetFinalTimeCodeFromLastBytes(reader, replayConfig) ?? throw new InvalidOperationException("Unable to determine final time code");
                    outputBuffer.AddRange(footer);
                }
                catch (Exception)
                {
                    // if the footer was corrupt, attempt to reconstruct it from the bytes at the point of failure 
                    var footer = new List<byte>();
                    // The rebuilt footer is the marker, the footer magic, the last good chunk's
                    // first 4 bytes as the frame count, and a single byte. The stored length is
                    // the count so far, M + 9, which satisfies GetFinalTimeCodeFromLastBytes since
                    // M + 9 − M − 4 equals the 5 trailing bytes.
                    footer.AddRange(expectedTerminator);
                    footer.AddRange(Encoding.ASCII.GetBytes(replayConfig.FooterMagic));
                    footer.AddRange(currentMagicBytes);
                    footer.Add(2);
                    var offset = footer.Count;
                    footer.AddRange(BitConverter.GetBytes(offset));
                    outputBuffer.AddRange(footer);
                }

                // The original file is left untouched. For example, game.rep is written as
                // game.fixed.rep.
                File.WriteAllBytes(Path.ChangeExtension(FilePath, ".fixed" + Path.GetExtension(FilePath)), outputBuffer.ToArray());
                // Only the marker text is removed, so the caption keeps its surrounding brackets.
                MatchInfoCaption = MatchInfoCaption.Replace("!!!CORRUPT!!!", "").Trim();
                return true;
            }
        }
        catch (Exception)
        {
            // Reached when the header cannot be copied, the file cannot be opened, or the write
            // fails. In each of these cases the caption is left unchanged.
            return false;
        }
    }
}
