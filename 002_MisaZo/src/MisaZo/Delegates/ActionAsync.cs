using System.Threading.Tasks;

namespace MisaZo.Delegates
{
	public delegate Task ActionAsync<in T>(T obj);
}
