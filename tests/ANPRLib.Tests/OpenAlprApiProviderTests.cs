/*
 * OpenAlprApiProvider reading generated plate pictures through the OpenALPR client stand-in
 * (tesseract-ocr): the three RecognizeAsync inputs, the JPEG archive, and the error results.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ANPRLib;
using Xunit;

public class OpenAlprApiProviderTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own empty folder. The
    /// Single() call at 322 depends on that, because it expects exactly one archived JPEG. Each
    /// test deletes the folder when it ends.
    /// </summary>
    readonly string Dir = Path.Combine(Path.GetTempPath(), "anpr-tests-" + Guid.NewGuid().ToString("N"));

    // A white plate with a black rim at (80,80)-(320,160) on a grey picture.
    static Bitmap Picture(string plate)
    {
        var bmp = new Bitmap(400, 240);
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold))
        {
            g.Clear(Color.DarkGray);
            // Passing null gives a plain grey picture with no plate. The error test uses it.
            if (plate == null)
                return bmp;
            g.FillRectangle(Brushes.White, 80, 80, 240, 80);
            g.DrawRectangle(new Pen(Color.Black, 3), 80, 80, 240, 80);
            // The text is drawn inside the rim. Any corner the provider returns should therefore
            // fall inside 80..320 by 80..160, which is what 332 checks.
            g.DrawString(plate, font, Brushes.Black, 100, 98);
        }
        return bmp;
    }

    [Fact]
    public async Task RecognizeAsync_ReadsPlateFromImageStreamAndFile_AndArchivesJpeg()
    {
        var anpr = new OpenAlprApiProvider { ImagePath = Dir, SaveImageQuality = 30 };
        var results = new[] { await anpr.RecognizeAsync(Picture("ABC 123")) }.ToList();
        // Only the Bitmap call has run so far, so its archived JPEG is the only file. The stream
        // and path inputs then read that same file back.
        var archived = Directory.GetFiles(Dir, "*.jpg").Single();
        using (var stream = File.OpenRead(archived))
            results.Add(await anpr.RecognizeAsync(stream));
        results.Add(await anpr.RecognizeAsync(archived));
        foreach (var r in results)
        {
            Assert.Null(r.Error);
            // "ABC 123" was drawn with a space, but the expected plate is "ABC123".
            Assert.Equal("ABC123", r.PlateNumber);
            Assert.InRange(r.Confidence, 50m, 100m);
            Assert.Equal(4, r.Coordinates.Count);
            Assert.All(r.Coordinates, p => Assert.True(p.X > 80 && p.X < 320 && p.Y > 80 && p.Y < 160, p.ToString()));
        }
        // Quality 30 scales the first luminance quantisation value 16 to 27 (IJG: 16 * (5000/30) / 100).
        var jpeg = File.ReadAllBytes(archived);
        // This finds the first DQT marker (0xFF 0xDB). In JPEG, the marker is followed by two
        // length bytes and one precision/table-id byte. That makes dqt + 5 the table's first
        // value.
        var dqt = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xDB);
        Assert.Equal(27, jpeg[dqt + 5]);
        using (var img = Image.FromFile(archived))
            Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
        Directory.Delete(Dir, true);
    }

    [Fact]
    public async Task RecognizeAsync_NoPlateOrUnreadableFile_GivesErrorResult()
    {
        var anpr = new OpenAlprApiProvider { ImagePath = Dir };
        var none = await anpr.RecognizeAsync(Picture(null));
        Assert.Equal("Unable to recognize any number plate.", none.Error);
        Assert.Null(none.PlateNumber);

        // The test never creates Dir itself. This write only works because the RecognizeAsync call
        // above created it.
        var file = Path.Combine(Dir, "broken.jpg");
        File.WriteAllText(file, "not a picture");
        var broken = await anpr.RecognizeAsync(file);
        // An unreadable file does not give the no-plate message. It gives an error starting with
        // "Error: ", and PlateNumber is still null.
        Assert.StartsWith("Error: ", broken.Error);
        Assert.Null(broken.PlateNumber);
        Directory.Delete(Dir, true);
    }
}
