namespace Valdanix.DrareVan.Models.BaseClasses
{
    using System.Collections.Generic;

    /// <summary>
    /// Base of the view models whose views report their binding validation errors (<c>UIValidation.IsUIValidationErrorSink</c>)
    /// </summary>
    public abstract class ViewModelBaseWithUIValidation : ModelBase, IUIValidationErrorSink
    {
        private readonly Dictionary<string, string> _uiValidationErrors = new Dictionary<string, string>();

        #region IUIValidationErrorSink

        public void AddUIValidationError(string propertyName, string error)
        {
            _uiValidationErrors[propertyName] = error;
        }

        public void RemoveUIValidationError(string propertyName)
        {
            _uiValidationErrors.Remove(propertyName);
        }

        #endregion
    }
}
