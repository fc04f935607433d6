/*
 * Holds the data for one computer-vision recognition result so that Newtonsoft.Json can read and
 * write it. CVItem stores the algorithm name, a result id and a CVItemElementObj. CVItemElementObj
 * carries the text, the template image, the uniqueness flag, the anchor and the corner points. The
 * corner properties on CVItem (left_top, right_top, right_bottom, left_bottom) are read-only views
 * into result_value.locations. They are JsonIgnore, so they are computed from the stored points
 * and never written as separate JSON fields.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.CV
{
    /// <summary>
    /// Newtonsoft writes and reads only algorithm, result_id and result_value, under those
    /// snake_case property names, because content and the four corners are marked JsonIgnore.
    /// </summary>
    [Serializable]
    public class CVItem
    {
        /// <summary>
        /// The corners map to fixed slots, going clockwise from the top left: 0 left top, 1 right
        /// top, 2 right bottom, 3 left bottom. A null result_value throws NullReferenceException,
        /// and a locations array that is too short throws IndexOutOfRangeException.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float[] left_top
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.result_value.locations[0];
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public float[] right_top
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.result_value.locations[1];
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public float[] right_bottom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.result_value.locations[2];
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public float[] left_bottom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.result_value.locations[3];
            }
        }

        /// <summary>
        /// Newtonsoft skips this property, so content is empty after deserialization until code
        /// assigns it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string content
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.contentText;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.contentText = value;
            }
        }

        public string algorithm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.algorithmName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.algorithmName = value;
            }
        }

        public string result_id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.resultId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.resultId = value;
            }
        }

        public CVItemElementObj result_value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.resultValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.resultValue = value;
            }
        }

        private string contentText;

        private string algorithmName;

        private string resultId;

        private CVItemElementObj resultValue;
    }

    /// <summary>
    /// This is the payload of a CVItem, and it is serialized in full under its snake_case property
    /// names.
    /// </summary>
    [Serializable]
    public class CVItemElementObj
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CVItemElementObj()
        {
            // The array has four slots, one for each corner, and every slot starts as null. On a
            // fresh object left_top returns null, and indexing into that null throws until a point
            // is assigned.
            this.locations = new float[4][];
        }

        public string text_contents
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.textContents;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.textContents = value;
            }
        }

        public string template_image
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.templateImage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.templateImage = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole jagged array, so after assignment the length depends on
        /// the caller or the JSON and may not be four. The corner getters on CVItem assume at least
        /// four entries.
        /// </summary>
        public float[][] locations
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.locationPoints;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.locationPoints = value;
            }
        }

        public bool is_unique
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isUnique;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.isUnique = value;
            }
        }

        public string anchor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.anchorText;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.anchorText = value;
            }
        }

        private string textContents;

        private string templateImage;

        private float[][] locationPoints;

        private bool isUnique;

        private string anchorText;
    }
}
