/*
 * Emits a CREATE PROCEDURE statement through a state machine kept in State, so calls must come in
 * order. Title writes the header and runs the parameters callback indented, and each Parameter
 * call made inside it appends one parameter. Body then writes AS and BEGIN, runs the body callback
 * indented, writes END and returns State to None, so another procedure can follow. An out-of-order
 * call throws InvalidStoredProcStateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.Databases;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using MisaZo.Types.Expression;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public class StoredProcWriter : WriterBase, IStoredProcWriter
	{
		public StoredProcWriter(StringBuilder sb)
			: base(sb)
		{
		}

		public StoredProcWriter(IWriter nestedWriter)
			: base(nestedWriter)
		{
		}

		public StoredProcState State { get; private set; }

		public void Title(StoredProc storedProc, Action parameters)
		{
			if (State != StoredProcState.None)
				throw new InvalidStoredProcStateException();
			this.Append("CREATE PROCEDURE {name}", new Dictionary<string, object>()
				{
					{ "name", Sql.SchemaQualifiedName(storedProc, false) }
				});
			State = StoredProcState.ParametersStart;
			this.Indent(parameters);
		}

		public void Parameter(string name, TypeDefinition typeWithLength, Literal<object> defaultValue, MisaZo.Enums.Direction direction)
		{
			switch (State)
			{
				case StoredProcState.Parameters:
					this.Write(",", null);
					break;
				case StoredProcState.ParametersStart:
					State = StoredProcState.Parameters;
					break;
				default:
					throw new InvalidStoredProcStateException();
			}
			if (!name.StartsWith("@"))
				name = "@" + name;
			Append("{name} {type}", new Dictionary<string, object>
				{
					{ "name", name },
					{ "type", Sql.Type(typeWithLength) }
				});
			if (defaultValue is not null)
			{
				Write(" = ", null);
				new CodeWriter(this).Output(defaultValue);
			}
			switch (direction)
			{
				case MisaZo.Enums.Direction.InOut:
					Write(" OUTPUT", null);
					break;
			}
		}

		public void Body(Action body)
		{
			if (State != StoredProcState.Parameters && State != StoredProcState.ParametersStart)
				throw new InvalidStoredProcStateException();
			Append("AS\r\nBEGIN", null);
			State = StoredProcState.Body;
			this.Indent(body);
			// The body callback must leave State at Body, otherwise no END is written and an
			// exception is thrown.
			if (State != StoredProcState.Body)
				throw new InvalidStoredProcStateException();
			Append("END", null);
			State = StoredProcState.None;
		}
	}
}
