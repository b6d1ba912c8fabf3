// Generates the fake cameras' plain sample images (star field, dark frame, planet).
using System; using System.Drawing; using System.Drawing.Imaging; using System.Drawing.Drawing2D; using System.Linq;
class G {
  static void Main(string[] a) {
    // a[0] is the folder holding SampleFiles and Resources. The fixed seed 42 makes every run draw
    // the same stars and pixels.
    var dir = a[0]; var rnd = new Random(42);
    using (var bm = new Bitmap(1280, 960, PixelFormat.Format24bppRgb))
    using (var g = Graphics.FromImage(bm)) {
      g.Clear(Color.Black); g.SmoothingMode = SmoothingMode.AntiAlias;
      // faint nebula: concentric translucent ellipses
      for (int i = 12; i > 0; i--) using (var b = new SolidBrush(Color.FromArgb(10, 60, 25, 45))) g.FillEllipse(b, 640 - i * 15, 480 - i * 11, i * 30, i * 22);
      // Draws 80 stars at least 20 px inside the edges. The radius comes from a list where 1
      // appears twice, and brightness runs from 90 to 255, with blue 20 higher but capped at 255.
      for (int i = 0; i < 80; i++) {
        int x = rnd.Next(20, 1260), y = rnd.Next(20, 940); float r = new[] {1f, 1f, 1.5f, 2f, 3f}[rnd.Next(5)]; int v = rnd.Next(90, 256);
        using (var b = new SolidBrush(Color.FromArgb(v, v, Math.Min(255, v + 20)))) g.FillEllipse(b, x - r, y - r, 2 * r, 2 * r);
      }
      bm.Save(dir + "/SampleFiles/m42_dim.png", ImageFormat.Png);
    }
    using (var bm = new Bitmap(1280, 960, PixelFormat.Format24bppRgb)) {
      using (var g = Graphics.FromImage(bm)) g.Clear(Color.FromArgb(2, 2, 2));
      // The dark frame is near black, with 300 random grey pixels of level 10 to 59.
      for (int i = 0; i < 300; i++) { int v = rnd.Next(10, 60); bm.SetPixel(rnd.Next(1280), rnd.Next(960), Color.FromArgb(v, v, v)); }
      bm.Save(dir + "/SampleFiles/1280x960x32RGB_dark.png", ImageFormat.Png);
    }
    using (var bm = new Bitmap(622, 622, PixelFormat.Format24bppRgb))
    using (var g = Graphics.FromImage(bm)) {
      g.Clear(Color.Black); g.SmoothingMode = SmoothingMode.AntiAlias;
      // The 480 px disc starts at 71, so its centre is 71 + 240 = 311, the middle of the 622 px
      // image.
      using (var b = new SolidBrush(Color.FromArgb(200, 170, 120))) g.FillEllipse(b, 71, 71, 480, 480);
      g.SetClip(new Rectangle(0,0,622,622));
      // Clipping to the disc's outline keeps the bands and the spot inside the planet.
      using (var path = new GraphicsPath()) { path.AddEllipse(71, 71, 480, 480); g.SetClip(path);
        using (var b = new SolidBrush(Color.FromArgb(150, 110, 70))) { g.FillRectangle(b, 0, 250, 622, 25); g.FillRectangle(b, 0, 345, 622, 18); }
        using (var b = new SolidBrush(Color.FromArgb(180, 90, 60))) g.FillEllipse(b, 380, 380, 50, 30); }
      var enc = ImageCodecInfo.GetImageEncoders().First(e => e.MimeType == "image/jpeg");
      // Saves as JPEG at quality 85.
      var ps = new EncoderParameters(1); ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
      bm.Save(dir + "/Resources/622px-PIA02873.jpg", enc, ps);
    }
  }
}
