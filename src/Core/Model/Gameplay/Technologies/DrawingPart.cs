/*
 * Names one piece of a drawing: the drawing's type id and its part index.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Technologies
{
	public class DrawingPart // drawing part 
	{
	    [Json.JsonAttribute("t")]
	    public int TypeId;

        [Json.JsonAttribute("p")]
        public int Part;
        
        public DrawingPart() 
		{
		}
	}

}
