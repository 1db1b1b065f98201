namespace Valdanix.DrareVan.Models.BaseClasses
{
    /// <summary>
    /// Receives the validation errors of the WPF bindings (see <c>UIValidation.IsUIValidationErrorSink</c>)
    /// </summary>
    public interface IUIValidationErrorSink
    {
        void AddUIValidationError(string propertyName, string error);

        void RemoveUIValidationError(string propertyName);
    }
}
