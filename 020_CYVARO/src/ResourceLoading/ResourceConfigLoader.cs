/*
 * Loads configuration text either from manifest resources embedded in an assembly that is loaded
 * by name, or from a file on disk. The parameterless constructor, also reached through Load, fills
 * Primary with a table string, Secondary with one embedded resource and Tertiary with two embedded
 * resources joined together. The path constructor only stores the path, and ReadFileText reads
 * that file when called. Both constructors call the runtime initializer and load resourceAssembly
 * before anything else, because every resource read goes through that assembly.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Runtime2;
using Resources2;
using Errors;

namespace ResourceLoading
{
    internal class ResourceConfigLoader
    {
        public string Primary()
        {
            return this.primary;
        }

        private void SetPrimary(string value)
        {
            this.primary = value;
        }

        private string primary;

        public string Secondary()
        {
            return this.secondary;
        }

        private void SetSecondary(string value)
        {
            this.secondary = value;
        }

        private string secondary;

        public string Tertiary()
        {
            return this.tertiary;
        }

        private void SetTertiary(string value)
        {
            this.tertiary = value;
        }

        private string tertiary;

        public string FilePath()
        {
            return this.filePath;
        }

        private void SetFilePath(string value)
        {
            this.filePath = value;
        }

        private string filePath;

        /// <summary>
        /// The runtime initializer runs before any StringTable lookup, and the assembly loads
        /// before the reads below that use it. This constructor fills Primary, Secondary
        /// and Tertiary but leaves FilePath null.
        /// </summary>
        public ResourceConfigLoader()
        {
            RuntimeInitializer.aJYdW5UzramTN();
            this.resourceAssembly = System.Reflection.Assembly.Load(StringTable.twngEIxItv(26848));
            SetPrimary(StringTable.twngEIxItv(26864));
            this.SetSecondary(this.ReadEmbeddedResource());
            this.SetTertiary(this.ReadCombinedResources());
        }

        public ResourceConfigLoader(string path)
        {
            RuntimeInitializer.aJYdW5UzramTN();
            this.resourceAssembly = System.Reflection.Assembly.Load(StringTable.twngEIxItv(26848));

            // Only the path is stored here, so Primary, Secondary and Tertiary stay null on this
            // instance and ReadFileText is the only way to get data from it.
            this.SetFilePath(path);
        }

        public string ReadFileText()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // File.Exists returns false for a null path, so calling this on an instance from the
            // parameterless constructor always throws.
            if (File.Exists(this.FilePath()))
            {
                using (StreamReader reader = new StreamReader(this.FilePath()))
                {
                    builder.Append(reader.ReadToEnd());
                }
            }
            else
            {
                // A missing file raises a plain Exception whose message comes from the string
                // table, rather than returning empty text.
                throw new Exception(StringTable.twngEIxItv(26892));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Equivalent to calling the parameterless constructor, so all three embedded reads happen
        /// immediately.
        /// </summary>
        public static ResourceLoading.ResourceConfigLoader Load()
        {
            return new ResourceLoading.ResourceConfigLoader();
        }

        private string ReadEmbeddedResource()
        {
            string[] resourceNames = new string[] { StringTable.twngEIxItv(26906) };

            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // The full manifest name is the table prefix at 26948 followed by the resource name.
            // The same prefix is used in ReadCombinedResources.
            using (StreamReader reader = new StreamReader(resourceAssembly.GetManifestResourceStream(StringTable.twngEIxItv(26948) + resourceNames[0])))
            {
                builder.Append(reader.ReadToEnd());
            }

            return builder.ToString();
        }


        private string ReadCombinedResources()
        {
            string[] resourceNames = new string[] { StringTable.twngEIxItv(27010), StringTable.twngEIxItv(27044) };
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            try
            {
                // Contents are appended in array order, the resource from 27010 first and then the
                // one from 27044, with no separator between them.
                foreach (string resourceName in resourceNames)
                {
                    StreamReader reader = new StreamReader(resourceAssembly.GetManifestResourceStream(StringTable.twngEIxItv(26948) + resourceName));
                    builder.Append(reader.ReadToEnd());
                }

            }
            catch (CommandException ex)
            {
                // Only CommandException is caught. It is logged with a table prefix, and any text
                // appended before the failure is still returned. Other exceptions propagate to the
                // constructor.
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error(StringTable.twngEIxItv(27080) + ex.Message);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Set by both constructors before any read, and never reassigned afterwards.
        /// </summary>
        private System.Reflection.Assembly resourceAssembly;

    }
}
