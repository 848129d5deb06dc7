/*
 * Names the fonts and warning icon embedded in the assembly and reads any of them by manifest
 * resource name into a byte array. It returns null when the resource is absent or reading throws.
 * All lists the same four names for callers that process every resource.
 */
using System.IO;
using System.Reflection;

namespace SyncGantt.Utils;

/// <summary>
/// 임베디드 리소스(폰트·아이콘)를 읽는 공용 로더.
/// </summary>
internal static class EmbeddedResources
{
    /// <summary>임베디드 리소스 이름.</summary>
    public const string FontRegular = "SyncGantt.Fonts.Pretendard-Regular.otf";
    public const string FontMedium = "SyncGantt.Fonts.Pretendard-Medium.otf";
    public const string FontSemiBold = "SyncGantt.Fonts.Pretendard-SemiBold.otf";
    public const string WarningIconSvg = "SyncGantt.Icon.warning.svg";

    /// <summary>임베디드 리소스 바이트(seekable이면 1회 할당, 아니면 MemoryStream 경유). 로드 실패 시 null.</summary>
    public static byte[] ReadBytes(string resourceName)
    {
        try
        {
            using var resourceStream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                return null;
            }

            if (resourceStream.CanSeek)
            {
                var bytes = new byte[resourceStream.Length];
                int offset = 0;
                int read;
                // Read can return fewer bytes than asked, so the loop keeps reading until the
                // array is full or Read returns 0.
                while (offset < bytes.Length && (read = resourceStream.Read(bytes, offset, bytes.Length - offset)) > 0)
                {
                    offset += read;
                }

                return bytes;
            }

            // Without a known length, the stream is copied into a growing buffer and then into an
            // exact-size array.
            using var memory = new MemoryStream();
            resourceStream.CopyTo(memory);
            return memory.ToArray();
        }
        catch
        {
            // A failure while opening or reading returns null, the same result as a missing
            // resource.
            return null;
        }
    }

    /// <summary>
    /// 임베디드 리소스 이름 전체 목록(폰트와 경고 아이콘).
    /// </summary>
    public static IReadOnlyList<string> All { get; } = new[]
    {
        FontRegular, FontMedium, FontSemiBold, WarningIconSvg,
    };
}
