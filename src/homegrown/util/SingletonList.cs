#region Using Directives
using System;
using System.Collections;
#endregion

namespace homegrown.util
{
	/// <summary>
	/// Lista de objetos únicos.
	/// </summary>
	/// <remarks>
	/// La lista de objetos únicos permite trabajar con múltiples objetos de una misma clase, 
	/// pero creando únicamente una instancia de cada de ellos.
	/// <para>
	/// Específicamente, se facilita la implementación de Singleton con una partición diferente 
	/// según un determinado parámetro.
	/// </para>
	/// <para>
	/// Por ejemplo, en el constructor de una clase cualquiera podríamos utilizar 
	/// <code>public MyClass(string parameter) { object o = SingletonList.GetInstance(parameter); }</code>
	/// De este modo, el primer objeto que se cree seguirá un patrón Singleton con el que se podrán 
	/// hacer múltiples referencias a una única instancia. Por otra parte, nunca se crearán dos 
	/// objetos cuyo parámetro enviado sea el mismo.
	/// </para>
	/// </remarks>
	/// <seealso cref="SingletonList.GetInstance"/>
	public sealed class SingletonList
	{
		/// <summary>
		/// Redirige el constructor privado a una propuesta de patrón Singleton.
		/// </summary>
		private class Nested
		{
			/// <summary>
			/// Instancia única.
			/// </summary>
			static internal readonly SingletonList instance = new SingletonList();
		}

		/// <summary>
		/// Diccionario de instancias indexadas por su entrada.
		/// </summary>
		/// <remarks>
		/// Se implementa como una propuesta de acceso sincronizado al objeto 
		/// instanciado.
		/// </remarks>
		internal System.Collections.IDictionary dictionary;

		/// <summary>
		/// Constructor en acceso privado de la instancia de la clase <see cref="SingletonList"/>.
		/// </summary>
		private SingletonList()
		{
			// SortedList orders its keys and throws ArgumentNullException on a null key, so
			// GetInstance needs a non-null entry.
			this.dictionary = new SortedList();
		}

		/// <summary>
		/// Obtiene la instancia de un objeto requerido.
		/// </summary>
		/// <param name="entry">Objeto indexador de la instancia.</param>
		/// <returns>Instancia del objeto.</returns>
		public static object GetInstance(string entry)
		{
			// The check and the insert run under one lock, so two threads asking for the same new
			// key get the same object.
			lock (SingletonList.Nested.instance.dictionary.SyncRoot)
			{
				// Keys are compared with the string's default comparer, so entries that differ
				// only in case are separate instances.
				if (!SingletonList.Nested.instance.dictionary.Contains(entry))
				{
					// The stored value is a plain object, so it is useful only as a per-key
					// identity or lock token. Entries are never removed.
					SingletonList.Nested.instance.dictionary.Add(entry, new object());
				}
				return SingletonList.Nested.instance.dictionary[entry];
			}
		}
	}
}
