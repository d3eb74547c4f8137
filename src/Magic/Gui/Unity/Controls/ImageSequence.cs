/*
 * Animates an image by swapping through numbered texture files. The constructor expands the source
 * path into frames numbered from 0 up to the number in the file name and loads each one.
 * DrawBackground picks a frame from elapsed time while playing. ShowFrame holds a single frame,
 * and Start switches back to playback.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using UnityEngine;

#endregion

    public class ImageSequence : Image {
    #region Fields

        private Texture2D[] frames;

        private bool playing;
        public float FrameRate = 20f;

        /// <summary>
        /// Negative means playback has not started yet; the first draw while playing records the
        /// clock here.
        /// </summary>
        private float startTime = -1f;

    #endregion

    #region Constructors and Destructors

        private ImageSequence(State state, XmlNode node)
            : base(state, node) {
            GuiReader.TryGetFloatAttribute(node, "frameRate", out FrameRate, FrameRate);
            var input = source;
            var directory = string.Empty;
            input = input.Replace('\\', '/');
            int num = input.LastIndexOf('/');
            // The directory is split off only when a slash exists and is not the last character.
            if (num >= 0 && num < input.Length - 1) {
                directory = input.Substring(0, num + 1);
                input = input.Substring(num + 1);
            }
            num = input.LastIndexOf('.');
            // On either parse error, frames stays unset and playing stays false.
            if (num < 0 || num >= input.Length - 1) {
                global::Core.Globals.ReportError("ImageSequence: name parsing error: " + source);
                return;
            }
            var str = input.Substring(num);
            input = input.Substring(0, num);
            var pattern = "[0-9]+$";
            var regex = new Regex(pattern);
            var match = regex.Match(input);
            if (!match.Success) {
                global::Core.Globals.ReportError("ImageSequence: no sequence number found: " + source);
                return;
            }
            var str3 = match.Value;
            input = input.Substring(0, input.Length - str3.Length);
            // For dir/anim_012.png the directory is dir/, the prefix is anim_, the extension is
            // .png and the digits are 012. That gives 13 frames, anim_000.png to anim_012.png,
            // padded to the digits' width by the format 000.
            var num2 = int.Parse(str3) + 1;
            var length = str3.Length;
            var str4 = string.Empty;
            for (var i = 0; i < length; i++) {
                str4 += "0";
            }
            frames = new Texture2D[num2];
            var dictionary = new Dictionary<string, string>();
            for (var j = 0; j < num2; j++) {
                var str5 = j.ToString(str4);
                var str6 = directory + input + str5 + str;
                frames[j] = GuiHelper.LoadTextureWithParams(GetState(), str6, dictionary, true);
            }
            playing = true;
        }

    #endregion

    #region Public Methods and Operators

        public override void DrawBackground() {
            if (playing) {
                var time = Time.time;
                if (startTime < 0f) {
                    startTime = time;
                }
                time -= startTime;
                time *= FrameRate;
                // Elapsed seconds times the frame rate, truncated, then wrapped around the frame
                // count. At 20 fps and 0.73 s, 14.6 truncates to 14, which is index 1 with 13
                // frames.
                var index = (int)time % frames.Length;
                SetTexture(frames[index]);
            }
            base.DrawBackground();
        }

        public static Control Create(State state, XmlNode node) {
            if (node != null && node.Name == "mx:Image") {
                bool flag;
                // Only mx:Image nodes with isSequence set to true become sequences; every other
                // node gives null.
                GuiReader.TryGetBoolAttribute(node, "isSequence", out flag, false);
                if (flag) {
                    return new ImageSequence(state, node);
                }
            }
            return null;
        }

        /// <summary>
        /// Stops playback and holds the given frame. The index must lie within the frame count.
        /// </summary>
        public void ShowFrame(int frame) {
            playing = false;
            SetTexture(frames[frame]);
        }

        public void Start() {
            // Resetting startTime makes the next draw restart at frame 0.
            startTime = -1f;
            playing = true;
        }

    #endregion
    }
}
