/*
 * Describes a named button with an image and an optional tooltip, and runs the action supplied at
 * construction when DoAction is called.
 */
#region

using System;
using System.Drawing;

#endregion

namespace RenreVia.Models
{
    public class CustomButton
    {
        private readonly Action _action;

        internal CustomButton(string name, Image image, Action action, string toolTipText = null)
        {
            Name = name;
            Image = image;
            ToolTipText = toolTipText;
            _action = action;
        }

        public string Name { get; private set; }
        public Image Image { get; private set; }
        public string ToolTipText { get; private set; }

        /// <summary>
        /// Calls the stored delegate directly, so a null action throws here.
        /// </summary>
        public void DoAction()
        {
            _action();
        }
    }
}
