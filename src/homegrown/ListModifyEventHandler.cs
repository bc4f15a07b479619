/*
 * Declares the signature of generic list-modification events, which receive the sender and a
 * ListModifyEventArgs<T>.
 */
using homegrown.data;

namespace homegrown {
	public delegate void ListModifyEventHandler<T>( object sender, ListModifyEventArgs<T> e );
}
