/*
 * Parses just enough of a RIFF/WAVE byte array to derive its play length: after checking the RIFF
 * and WAVE tags it walks the chunk list, keeping the sample and byte rates from the fmt chunk, and
 * divides the data chunk's length by the byte rate once it reaches data.
 */
using System.Buffers.Binary;

namespace Dorravel.Workspace.Plugin.Speech.Dorravel.Helpers;

public static class WavHeader
{
    /// <summary>Format details read from a RIFF/WAVE byte array.</summary>
    /// <returns>Audio length in seconds and sample rate in Hz, or null when the bytes are not a usable WAV.</returns>
    public static (double Seconds, int SampleRate)? Read(byte[] bytes)
    {
        if (bytes.Length < 12 ||
            !Ascii(bytes, 0, "RIFF") ||
            !Ascii(bytes, 8, "WAVE"))
            return null;

        var byteRate = 0;
        var sampleRate = 0;
        var offset = 12;
        while (offset + 8 <= bytes.Length)
        {
            var size = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 4, 4));
            if (Ascii(bytes, offset, "fmt ") && offset + 20 <= bytes.Length)
            {
                sampleRate = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 12, 4));
                byteRate = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 16, 4));
            }
            else if (Ascii(bytes, offset, "data"))
            {
                // A size of zero or less, or one running past the buffer, falls back to the bytes
                // actually present; e.g. 16044 bytes with data at offset 36 gives 16000.
                var dataLength = size <= 0 || offset + 8L + size > bytes.Length
                    ? bytes.Length - offset - 8L
                    : size;
                return byteRate <= 0 ? null : ((double)dataLength / byteRate, sampleRate);
            }

            if (size < 0) return null;
            // Chunks are padded to even length, so a 7-byte chunk advances the offset by 16 bytes.
            offset += 8 + size + (size & 1);
        }

        return null;
    }

    private static bool Ascii(byte[] bytes, int offset, string text)
    {
        if (offset + text.Length > bytes.Length) return false;
        for (var i = 0; i < text.Length; i++)
        {
            if (bytes[offset + i] != text[i]) return false;
        }

        return true;
    }
}
