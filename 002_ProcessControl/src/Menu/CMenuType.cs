/*
 * Integer codes for four menu kinds, valued 1 to 4, with none equal to zero.
 */
namespace Menu
{
	public class CMenuType
	{
		public const int TreeWithData = 1;
		public const int Tree = 2;
		public const int DeskTop = 3;
		public const int TreeWithDataCaption = 4;
		
		public CMenuType ()
		{
		}
	}
}
