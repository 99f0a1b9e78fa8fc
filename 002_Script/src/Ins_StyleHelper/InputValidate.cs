using UnityEngine;

namespace Ins_StyleHelper
{
    public class InputValidate
    {
        /// <summary>
        /// Validator for NGUI UI.Input
        /// Input begin String is visible.
        /// Input String must be positive Float number
        /// </summary>
        public static UIInput.OnValidate onValidatePositiveFloat = (string text, int charIndex, char ch) =>
        {
            if (ch >= '0' && ch <= '9') // Can look string until 9
                return ch;
            if (ch == '.' && !text.Contains(".")) // Can look string once
                return ch;

            return '\0'; // if not eqau any valid, return Null
        };

        /// <summary>
        /// Validator for NGUI UI.Input
        /// Input begin String is visible.
        /// Input String must be positive Integer number
        /// </summary>
        public static UIInput.OnValidate onValidatePositiveInt = (string text, int charIndex, char ch) =>
        {
            if (ch >= '0' && ch <= '9')  // Can look string until 9
                return ch;

            return '\0'; // if not eqau any valid, return Null
        };
    }
}
