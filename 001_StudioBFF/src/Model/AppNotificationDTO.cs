/*
 * Carries one critical notification from the notifications reply: id, title and text, plus an
 * optional image, three optional buttons and a learn-more link.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A critical notification shown at start; each optional section may be missing.
    /// </summary>
    [DataContract(Name = "AppNotification")]
    public class AppNotificationDTO
    {
        /// <summary>
        /// Id, Title and Content are always serialized, even when null.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = true)]
        public string Id { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "content", EmitDefaultValue = true)]
        public string Content { get; set; }

        /// <summary>
        /// The optional parts have EmitDefaultValue set to false, so a null part is left out of
        /// serialized output.
        /// </summary>
        [DataMember(Name = "image", EmitDefaultValue = false)]
        public ImageDTO Image { get; set; }

        [DataMember(Name = "confirmButton", EmitDefaultValue = false)]
        public ButtonDTO ConfirmButton { get; set; }

        [DataMember(Name = "dismissToggle", EmitDefaultValue = false)]
        public ButtonDTO DismissToggle { get; set; }

        [DataMember(Name = "updateButton", EmitDefaultValue = false)]
        public ButtonDTO UpdateButton { get; set; }

        [DataMember(Name = "learnMoreLink", EmitDefaultValue = false)]
        public ExternalLinkDTO LearnMoreLink { get; set; }
    }
}
