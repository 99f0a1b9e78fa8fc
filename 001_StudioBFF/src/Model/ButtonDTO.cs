using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A button or toggle of a notification: whether it is offered, and its text.
    /// </summary>
    [DataContract(Name = "Button")]
    public class ButtonDTO
    {
        [DataMember(Name = "enabled", EmitDefaultValue = true)]
        public bool Enabled { get; set; }

        [DataMember(Name = "text", EmitDefaultValue = true)]
        public string Text { get; set; }
    }
}
