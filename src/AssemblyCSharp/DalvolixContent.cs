using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
    /// <summary>
    /// Abstract class to have common Id, Name and classification across all independant
    /// content types.
    /// </summary>
    [Serializable]
    public class DalvolixContent : IContent
    {
        public DalvolixContent()
        {
            // Name and ShortDescription start as empty values rather than null; the moderation
            // fields stay null.
            Name = new MultiLangString();
            ShortDescription = new MultiLangString();
        }

        private bool modified = false;

        [Serializable]
        public class AtlasUser
        {
            public string Email;
            public string FirstName;
            public string LastName;
        }

        [Serializable]
        public class Moderation
        {
            // Moderation state options.
            public enum ModerationState
            {
                /// <summary>
                /// Error if exported.
                /// </summary>
                NotModerated, // Not set and will produce an error if exported
                /// <summary>
                /// Don't publish, don't keep in editor.
                /// </summary>
                Rejected, // Don't publish, don't keep in editor
                /// <summary>
                /// Publish.
                /// </summary>
                Approved, // Publish
                /// <summary>
                /// Don't publish, keep on server and in editor.
                /// </summary>
                Excluded, // Don't publish, keep on server and in editor
                /// <summary>
                /// Publish, keep in editor for improvement.
                /// </summary>
                RequiresImprovement, // Publish, in editor for improvment
                /// <summary>
                /// Don't publish, keep on server and in editor.
                /// </summary>
                Incomplete, // Don't publish, keep on server and in editor
                NotEdited,
            }

            public AtlasUser Moderator;

            [DoNotSerialize]
            public ModerationState State;

            [DoNotSerialize]
            public string Reason;

            public bool AllowPublishing()
            {
                // Only Approved and RequiresImprovement publish; a new enum value must be added
                // here or this method throws.
                switch(this.State)
                {
                    case ModerationState.Approved:
                    case ModerationState.RequiresImprovement:
                        return true;
                    case ModerationState.NotEdited:
                    case ModerationState.NotModerated:
                    case ModerationState.Rejected:
                    case ModerationState.Excluded:
                    case ModerationState.Incomplete:
                        return false;
                    default:
                        throw new Exception("Unsupported moderation state");
                }
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the region this Content is associated with.
        /// </summary>
        /// <value>The area identifier.</value>
        public string AreaId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the subaregion this Content is associated with.
        /// </summary>
        /// <value>The sub area identifier.</value>
        public string SubAreaId { get; set;}

        /// <summary>
        /// Gets or sets the collection of contibutors.
        /// </summary>
        /// <value>The contributors.</value>
        public List<AtlasUser> Contributors;

        /// <summary>
        /// Gets or sets the content moderation. The content is requires moderation before publishing.
        /// </summary>
        /// <value>The content moderation.</value>
        public Moderation ContentModeration;

        /// <summary>
        /// Gets or sets the content proof reading. The content is okay to be published but requires proofing for mispellings etc.
        /// </summary>
        /// <value>The content proof reading.</value>
        public Moderation ContentProofreading;

        /// <summary>
        /// Gets or sets the source of this content define a dataset that the content was derived from
        /// </summary>
        /// <value>The source.</value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the type of the source. e.g. OpenStreetMap, OS OpenData etc
        /// </summary>
        /// <value>The type of the source.</value>
        public string SourceType { get; set; }

        /// <summary>
        /// Gets or sets the name of the uppercase. Provides a non-cased name for sorting.
        /// </summary>
        /// <value>The name of the uppercase.</value>
        public string NameUppercase { get; set; }

        /// <summary>
        /// Gets or sets the filename of this content.
        /// </summary>
        /// <value>The filename.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the multi language content name.
        /// </summary>
        /// <value>The multi language content name.</value>
        public MultiLangString Name { get; set; }

        public MultiLangString ShortDescription { get; set; }
        /// <summary>
        /// Gets a value indicating whether this <see cref="AssemblyCSharp.DalvolixContent"/> is modified.
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        public bool Modified
        {
            get { return this.modified; }
        }

        public void SetModified()
        {
            modified = true;
        }

        /// <summary>
        /// Gets the threshold distance of the given importance. 
        /// </summary>
        /// <returns>The threshold distance.</returns>
        /// <param name="importance">Importance.</param>
        public static float GetThresholdDistance(int importance)
        {
            // Importance outside 1 to 10 gets the widest distance, 1000000; higher importance
            // numbers give shorter distances, for example 1 → 50000 and 10 → 100.
            float thresholdDistance = 1000000f;
            switch(importance)
            {
                case 1:
                    thresholdDistance = 50000;
                    break;
                case 2:
                    thresholdDistance = 20000;
                    break;
                case 3:
                    thresholdDistance = 10000;
                    break;
                case 4:
                    thresholdDistance = 5000;
                    break;
                case 5:
                    thresholdDistance = 3000;
                    break;
                case 6:
                    thresholdDistance = 2000;
                    break;
                case 7:
                    thresholdDistance = 1000;
                    break;
                case 8:
                    thresholdDistance = 500;
                    break;
                case 9:
                    thresholdDistance = 200;
                    break;
                case 10:
                    thresholdDistance = 100;
                    break;
            }

            return thresholdDistance;
        }
    }
}
