/*
 * Declares the signature of generic list events, which receive the sender and a ListEventArgs<T>.
 */
using homegrown.data;

namespace homegrown {
	public delegate void ListEventHandler<T>( object sender, ListEventArgs<T> e );
}
