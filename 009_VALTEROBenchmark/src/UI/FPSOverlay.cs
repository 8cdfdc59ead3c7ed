/*
 * Draws an on-screen frame-time overlay. Update measures the time between consecutive Update calls
 * with a Stopwatch, keeps a smoothed value and stores each sample in a ring buffer with one entry
 * per graph column. GraphUpdateJob renders that history into a pixel back buffer through
 * GlobalJobSystem. Sync, called once per Update, uploads the last finished buffer to a texture and
 * queues a new render only when the previous one has completed. OnGUI draws the texture in the
 * chosen corner and labels it with the last and smoothed frame times and rates.
 */
using UnityEngine;
using System;
using System.Diagnostics;

using Debug = UnityEngine.Debug;
using VALTERO.Parallelism;

namespace VALTERO.Benchmark.UI
{
  public class FPSOverlay : MonoBehaviour
  {
    [Serializable]
    public class Config
    {
      public enum Alignment { TopLeft, TopRight, BottomRight, BottomLeft }
      public int VerticalPadding = 0;
      public int HorizontalPadding = 0;
      public int Width = 200;
      public int Height = 50;
      /// <summary>
      /// Evaluated with frame time in seconds: green at 0, yellow at 1/30 s and red from 1/10 s on.
      /// </summary>
      public Gradient FrametimeGradient = new Gradient {
        colorKeys = new[] {
          new GradientColorKey(Color.green, 0.0f),
          new GradientColorKey(Color.yellow, 1.0f / 30.0f),
          new GradientColorKey(Color.red, 1.0f / 10.0f),
        },
        mode = GradientMode.Blend
      };
      public Color32 BackgroundColor = new Color32(0, 0, 0, 255);
      public Color32 FPS60Color = new Color32(64, 64, 64, 255);
      public Color32 FPS30Color = new Color32(32, 32, 32, 255);
      [Range(0, 255)]
      public int Opacity = 255;
      public Alignment Placement = Alignment.TopRight;
      /// <summary>
      /// Frame time in seconds that fills the whole graph height; longer frames draw a full column.
      /// </summary>
      public float UpperFrametimeLimit = 1.0f / 10.0f;
    }
    private class GraphUpdateJob: IJob
    {
      private int textureHeight;
      private int textureWidth;
      private Config configuration;

      public GraphUpdateJob(Config configuration) {
        this.configuration = configuration;
        graphTex = new Texture2D(configuration.Width, configuration.Height, TextureFormat.ARGB32, false, true);
        textureHeight = graphTex.height;
        textureWidth = graphTex.width;
        backBuffer = new Color32[graphTex.width * graphTex.height];
        // Starts as done so the first Sync uploads the default back buffer and queues the first
        // render.
        IsWorkDone = true;
      }

      ~GraphUpdateJob() {
        UnityEngine.Object.DestroyImmediate(graphTex);
      }

      private int frameTimeBeginCursor;
      private double[] frameTimeHistory;

      private Color32[] backBuffer;

      private Texture2D graphTex;
      public Texture2D GraphTexture { get { return graphTex; } }

      public bool IsWorkDone { get; private set; }

      /// <summary>
      /// Returns at once while a render is still running, so the texture keeps its older image and
      /// this frame's history is not copied. Otherwise it uploads the buffer from the last job and
      /// copies the history into the job's own array, so Update's later writes do not reach the
      /// render. It then queues the next render, which leaves the shown graph one finished job
      /// behind.
      /// </summary>
      public void Sync(int frameTimeBeginCursor, double[] history) {
        if (!IsWorkDone) {
          return;
        }

        graphTex.SetPixels32(backBuffer);
        graphTex.Apply(false, false);

        this.frameTimeBeginCursor = frameTimeBeginCursor;
        Array.Resize(ref frameTimeHistory, history.Length);
        Array.Copy(history, frameTimeHistory, history.Length);
        IsWorkDone = false;
        GlobalJobSystem.Instance.AddJob(this);
      }

      public void Work(int workerThreadId) {
        try {
          // 60 fps in pixels
          int fps60y = (int)(1.0 / 60.0 / configuration.UpperFrametimeLimit * textureHeight);
          // 30 fps in pixels
          int fps30y = (int)(1.0 / 30.0 / configuration.UpperFrametimeLimit * textureHeight);
          // With the defaults (limit 0.1 s, height 50), the 60 fps line is at 8 px and the 30 fps
          // line at 16 px. Columns run oldest to newest because the cursor points at the slot
          // Update overwrites next.
          for (int ht = 0; ht < frameTimeHistory.Length; ++ht) {
            var frameTime = frameTimeHistory[(ht + frameTimeBeginCursor) % frameTimeHistory.Length];
            Color32 barColor = configuration.FrametimeGradient.Evaluate((float)frameTime);

            // For a 0.02 s frame with the defaults this is 0.02 / 0.1 × 50 = 10 px, so rows 0 to 9
            // get the bar color. Rows up to the 60 fps and 30 fps lines get the band colors, and
            // the rest get the background. Row 0 is the bottom of the texture.
            int frameHeight = (int)(frameTime / configuration.UpperFrametimeLimit * textureHeight);

            for (int y = 0; y < textureHeight; ++y) {
              // height = 20 means the pixel at height 19 will change
              Color32 pixelColor = configuration.BackgroundColor;
              // Requires the history length to equal the texture width, which holds as both come
              // from Configuration.Width.
              int pixelPosition = y * textureWidth + ht;

              if (y < frameHeight) {
                pixelColor = barColor;
              } else if (y < fps60y) {
                pixelColor = configuration.FPS60Color;
              } else if (y < fps30y) {
                pixelColor = configuration.FPS30Color;
              }

              pixelColor.a = (byte)configuration.Opacity;
              backBuffer[pixelPosition] = pixelColor;
            }
          }
        } finally {
          // Set in finally so a failed render does not leave Sync waiting forever.
          IsWorkDone = true;
        }
      }
    }

    private Stopwatch stopwatch;


    private double lastFrametime;

    private double smoothedFrametime;

    public Config Configuration = new Config();
    private GUIStyle FpsStyle;

    private Color32[] graphPixels;
    private double[] frameTimeHistory;
    private int frameTimeBeginCursor;
    private GraphUpdateJob graphJob;

    void OnEnable() {
      stopwatch = new Stopwatch();
      // One history entry per pixel column of the graph.
      frameTimeHistory = new double[Configuration.Width];
      graphJob = new GraphUpdateJob(Configuration);
    }

    void Update() {
      // The stopwatch restarts at the end of each Update, so this is the time since the previous
      // Update; on the first Update after enabling it has not started yet and reads 0.
      lastFrametime = stopwatch.Elapsed.TotalSeconds;

      // Jumps at once to a spike, otherwise halves the distance to the new sample: from 0.05 s
      // with 0.016 s samples it goes to 0.033, then 0.0245.
      if (lastFrametime > smoothedFrametime) {
        smoothedFrametime = lastFrametime;
      } else {
        smoothedFrametime = (smoothedFrametime + lastFrametime) * 0.5;
      }

      frameTimeHistory[frameTimeBeginCursor] = lastFrametime;
      // The cursor now points at the oldest sample, where the graph starts.
      frameTimeBeginCursor = (frameTimeBeginCursor + 1) % frameTimeHistory.Length;
      UpdateGraph();

      stopwatch.Reset();
      stopwatch.Start();
    }

    void UpdateGraph() { graphJob.Sync(frameTimeBeginCursor, frameTimeHistory); }

    void OnGUI() {
      if (FpsStyle == null) {
        // GUI.skin can only be used inside OnGUI, so the style is built on the first call.
        FpsStyle = new GUIStyle(GUI.skin.FindStyle("Label"));
        Texture2D backGround = new Texture2D(4, 4);
        backGround.SetPixels32(new Color32[16]);
        FpsStyle.alignment = TextAnchor.UpperRight;
        FpsStyle.fontSize = 10;
      }

      // GUI coordinates start at the top left, so bottom placements subtract the overlay height
      // and padding.
      int originX = Screen.width - Configuration.Width;
      int originY = 0;
      switch (Configuration.Placement) {
        case Config.Alignment.TopLeft:
          originX = Configuration.HorizontalPadding;
          originY = Configuration.VerticalPadding;
          break;
        case Config.Alignment.TopRight:
          originX = Screen.width - Configuration.Width - Configuration.HorizontalPadding;
          originY = Configuration.VerticalPadding;
          break;
        case Config.Alignment.BottomRight:
          originX = Screen.width - Configuration.Width - Configuration.HorizontalPadding;
          originY = Screen.height - Configuration.Height - Configuration.VerticalPadding;
          break;
        case Config.Alignment.BottomLeft:
          originX = Configuration.HorizontalPadding;
          originY = Screen.height - Configuration.Height - Configuration.VerticalPadding;
          break;
      }
      GUI.DrawTexture(new Rect(originX, originY, Configuration.Width, Configuration.Height), graphJob.GraphTexture);
      float lineHeight = FpsStyle.lineHeight;
      GUI.color = Configuration.FrametimeGradient.Evaluate((float)lastFrametime);
      // The full-width label puts the time in ms at the right edge, and the half-width label
      // right-aligns the rate in the left half; a first-frame time of 0 shows an infinite rate.
      GUI.Label(new Rect(originX, originY, Configuration.Width, Configuration.Height),
          string.Format("{0:F2}ms", lastFrametime * 1_000.0), FpsStyle);
      GUI.Label(new Rect(originX, originY, Configuration.Width / 2f, Configuration.Height),
          string.Format("{0:F1} FPS", 1.0 / lastFrametime), FpsStyle);

      GUI.color = Configuration.FrametimeGradient.Evaluate((float)smoothedFrametime);
      // The second line, one line height lower, shows the smoothed values in their own gradient
      // color.
      GUI.Label(new Rect(originX, originY + lineHeight, Configuration.Width, Configuration.Height),
          string.Format("{0:F2}ms", smoothedFrametime * 1_000.0), FpsStyle);
      GUI.Label(new Rect(originX, originY + lineHeight, Configuration.Width / 2f, Configuration.Height),
          string.Format("{0:F1} FPS", 1.0 / smoothedFrametime), FpsStyle);
    }
  }
}
