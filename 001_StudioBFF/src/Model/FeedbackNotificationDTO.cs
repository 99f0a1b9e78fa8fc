/*
 * Describes one feedback prompt from the feedback notifications reply: its id, the feature tag it
 * belongs to, four integer limits on when it may show, and the texts and optional image around it.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A feedback prompt for a feature: when it may appear (uses, appearances, delay and cooldown in
    /// seconds), its texts and the confirmation shown after an answer.
    /// </summary>
    [DataContract(Name = "FeedbackNotification")]
    public class FeedbackNotificationDTO
    {
        [DataMember(Name = "id", EmitDefaultValue = true)]
        public string Id { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "featureTag", EmitDefaultValue = true)]
        public string FeatureTag { get; set; }

        /// <summary>
        /// The four limits are plain ints, so a limit missing from the reply deserializes as 0, not
        /// null.
        /// </summary>
        [DataMember(Name = "minUses", EmitDefaultValue = true)]
        public int MinUses { get; set; }

        [DataMember(Name = "maxAppearances", EmitDefaultValue = true)]
        public int MaxAppearances { get; set; }

        [DataMember(Name = "showDelay", EmitDefaultValue = true)]
        public int ShowDelay { get; set; }

        [DataMember(Name = "activationCooldown", EmitDefaultValue = true)]
        public int ActivationCooldown { get; set; }

        /// <summary>
        /// Every text member is always serialized, even when null.
        /// </summary>
        [DataMember(Name = "prompt", EmitDefaultValue = true)]
        public string Prompt { get; set; }

        [DataMember(Name = "confirmText", EmitDefaultValue = true)]
        public string ConfirmText { get; set; }

        [DataMember(Name = "dismissText", EmitDefaultValue = true)]
        public string DismissText { get; set; }

        [DataMember(Name = "confirmationTitle", EmitDefaultValue = true)]
        public string ConfirmationTitle { get; set; }

        [DataMember(Name = "confirmationText", EmitDefaultValue = true)]
        public string ConfirmationText { get; set; }

        /// <summary>
        /// The only member with EmitDefaultValue set to false, so a null image is left out when
        /// serialized.
        /// </summary>
        [DataMember(Name = "confirmationImage", EmitDefaultValue = false)]
        public ImageDTO ConfirmationImage { get; set; }
    }
}
