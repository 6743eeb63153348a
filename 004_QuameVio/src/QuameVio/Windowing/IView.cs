/*
 * Binds a view to its view model through a write-only property.
 */
namespace QuameVio.Windowing {
	public interface IView<T> where T : IViewModel {
		T ViewModel { set; }
	}
}
