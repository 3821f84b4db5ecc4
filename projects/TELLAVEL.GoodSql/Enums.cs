namespace TELLAVEL.GoodSql
{
	/// <summary> What a node of the connections tree stands for; a node's context menu is cm{NodeType} and its image Icon{NodeType}.bmp. </summary>
	public enum NodeType
	{
		Folder,
		Connection,
		Databases,
		Database,
		Tables,
		Table,
		Columns,
		Column,
		Keys,
		Constraints,
		Constraint,
		Indexes,
		Index,
		Statistics,
		Triggers,
		Trigger,
		Views,
		View,
		Synonyms,
		Synonym,
		Programmability,
		StoredProcs,
		StoredProc,
		Procedure,
		FunctionsScalar,
		FunctionScalar,
		FunctionsTable,
		FunctionTable,
		FunctionAggregate,
		Function,
		DBTriggers,
		TableTriggers,
		Assemblies,
		Types,
		Type,
		Rules,
		Defaults,
		PlanGuides,
		ServiceBroker,
		Storage,
		Diagrams,
		DatabaseSecurity,
		Schemas,
		Schema,
		Users,
		User,
		Roles,
		ServerSecurity,
		Credentials,
		CryptographicProviders,
		Audits,
		ServerAuditSpecifications,
		ServerObjects,
		LinkedServers,
		LinkedServer,
		Replication,
		Management,
		Agent,
		Jobs,
		Job,
		JobStep,
	}

	/// <summary> The keyboard commands, by the part of the window that processes them: each runs the ProcessCommand_ method of its name. </summary>
	public static class Command
	{
		public enum Global
		{
			NewQuery,
			OpenFile,
			Save,
			SaveAs,
			SaveAll,
			CloseTab,
			NextTab,
			PreviousTab,
			OpenFocusTreeViewConnections,
			OpenFocusTreeViewServer,
			OpenFocusListView,
			Find,
			FindNext,
			FindReverse,
			Close,
		}

		public enum Objects
		{
			Rename,
			Delete,
			Refresh,
			GoUp,
			GoBack,
			GoForward,
			Execute,
		}

		public enum Query
		{
			Execute,
			ToggleResults,
		}
	}

	public static class Keyboard
	{
		/// <summary> The keyboards of Settings.Keyboard2. </summary>
		public enum Category
		{
			Global,
			Objects,
			Query,
			Code,
			TextBox,
		}
	}
}

namespace TELLAVEL.GoodSql.Enums
{
	/// <summary> Where a generated script goes. </summary>
	public enum ScriptTo
	{
		QueryTab,
		Clipboard,
	}
}
