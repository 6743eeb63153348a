/*
 * Placemat view model contract: the model, one NPC view model per NPC, location id and grid size.
 */
using System.ComponentModel;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
	public interface IPlacematViewModel : IViewModel, INotifyPropertyChanged 
	{
		/// <summary>
		/// LocationId is also declared on IPlacematModel, so the view model and its model each
		/// carry a copy.
		/// </summary>
		IPlacematModel Model { get; set; }
		IPlacematNpcViewModel[] NpcViewModels { get; }
		string LocationId { get; set; }
		int2 GridSize { get; }
	}
}
