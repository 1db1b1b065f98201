namespace Valdanix.DrareVan.Repositories
{
    /// <summary>
    /// Loads and saves one object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IRepository<T>
    {
        T Load();

        void Save(T value);
    }

    /// <summary>
    /// Builds the default object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IFactory<T>
    {
        T Construct();
    }
}
