using System;


namespace homegrown {
	/// <summary>
	/// Flags que definem as opções da listagem
	/// </summary>
	[Flags]
	public enum NamedListOptions {
		/// <summary>
		/// Nenhuma opção
		/// </summary>
		None = 0,
		/// <summary>
		/// Mantém valores únicos
		/// </summary>
		Unique = 1,
		/// <summary>
		/// Faz a comparação de ítens case sensitive
		/// </summary>
		CaseSensitive = 2,
		/// <summary>
		/// Itens duplicados são ignorados. Sem opção é mantida a compatibilidade e é lançado o erro ObjectAlreadyInListException.
		/// </summary>
		IgnoreDuplicates = 4
	}


}
