/*
 * An abstract worker receives a JSON string into Data before Invoke runs; a generic initiator
 * creates a worker of a given type and loads the string into it.
 */
namespace Hope.Client
{
	public abstract class WorkManBase
	{        
	    public string Data;


		public abstract void Invoke();

		public void Load(string jsonstring)
		{
			Data = jsonstring;
		}

		

		
	}


	public class WorkManInitiator<_WorkMan> : IWorkManInitiator where _WorkMan : WorkManBase,new()
	{
		public WorkManBase CreateWorkMan(string jsonstring)
		{
			var workman = new _WorkMan();
			workman.Load(jsonstring);
			return workman;
		}

	}
}
