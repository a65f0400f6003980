/*
 * Disposable contract that links commands to representation objects. Commands are found by uint id
 * or by string, and are emitted by id or by representation, with named parameters. SuspendUpdates
 * and ResumeUpdates form a pair, and IsCommandEnabled checks a single id.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands
{
	public interface ICommandManager : IDisposable {
		object Owner { get; }
		void EmitCommand(object commandRepresentation, Dictionary<string, object> parameters);
		void EmitCommand(uint commandId, Dictionary<string, object> parameters);
		void AddCommandRepresentation(uint commandId, object commandRepresentation);
		void AddCommandRepresentations(uint commandId, params object[] commandRepresentations);
		void RemoveCommandRepresentation(object commandRepresentation);
		void SuspendUpdates();
		void ResumeUpdates();
		Command GetCommand(string commandIdString);
		bool IsCommandEnabled(uint commandId);
	}
}
