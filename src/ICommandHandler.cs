/// <summary>
/// Handles one command type; the in modifier makes TCommand contravariant, so a handler of a base
/// type can serve derived commands.
/// </summary>
public interface ICommandHandler<in TCommand> {
  void Handle(TCommand cmd);
}
