/*
 * An assembly-level attribute that carries build data: a texture compression type and a tag.
 * Initialize finds the first loaded assembly marked with it and copies its values into static
 * properties. Initialize must run before TextureCompressionType, BuildTag or Current are read.
 * Until then, or when no assembly carries the attribute, they stay null.
 */
using System;
using System.Reflection;

namespace Assets.Core.Model.Common {
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildInfo : Attribute {
        static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string TextureCompressionType { get; private set; }
        public static string BuildTag { get; private set; }
        public static BuildInfo Current { get; private set; }

        public string TextureCompression;
        public string Tag;

        public static void Initialize() {
            var assemlies = AppDomain.CurrentDomain.GetAssemblies();
            // Assemblies are checked in the order the AppDomain returns them, and the loop stops
            // at the first marked one. If several assemblies carry the attribute, only the first
            // found is used.
            foreach (var assemlie in assemlies) {
                var atributes = assemlie.GetCustomAttributes(typeof(BuildInfo), false);
                if (atributes.Length > 0) {
                    Current = (BuildInfo)atributes[0];
                    break;
                }
            }

            if (Current != null) {
                TextureCompressionType = Current.TextureCompression;
                BuildTag = Current.Tag;
                // Null values are logged as the text "null", so an unset field can be told apart
                // from an empty one.
                Log.InfoFormat("BuildInfo initialized. Compression type: '{0}', BuildTag: '{1}'", TextureCompressionType ?? "null", BuildTag ?? "null");
            }
            else {
                Log.Warn("BuildInfo initialized. No data found");
            }
        }
    }
}
