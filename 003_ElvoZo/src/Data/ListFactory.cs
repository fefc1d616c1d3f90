/*
 * Declares a class whose single constructor takes a string and keeps nothing.
 */
namespace ElvoZo.Data {
    public class ListFactory {
        public ListFactory(string List) {
            
        }

        
    }
}
