using System;

// ReSharper disable once CheckNamespace

namespace com.fenbenix.td.ai 
{
	#region GridNode
	/// <summary>
	/// Экз класса описывает одну ячейку на игровом поле, поиск ближайшего пути до определенной точки
	/// </summary>
	public class GridNode<T> where T : IWaypoint {
	public T _fieldTile;
		public float _f;
		public float _g;
		public int _h;
        public string _debug = String.Empty;
		public GridNode<T> _parent;
		public int _x;
		public int _y;

		/// <summary>
		/// Асц
		/// </summary>
		/// <param name="fieldTile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="f"></param>
		/// <param name="g"></param>
		/// <param name="h"></param>
		/// <param name="parent"></param>
		public GridNode(ref T fieldTile, int x, int y, float f, float g, int h, string debug, GridNode<T> parent)
			{
			_fieldTile				= fieldTile;
			_f						= f;
			_g						= g;
			_h						= h;
            _debug                  = debug;
			_parent					= parent;
			_x						= x;
			_y						= y;
			}

		//
		//	Global Properties
		public T fieldTile 
            { 
            get 
                { 
                return _fieldTile; 
                } 
            }
		} // GridNode
	#endregion
}
