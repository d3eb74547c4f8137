/// <summary>
/// How far a node and its children got with loading; the lowest phase of the tree holds the tree back.
/// </summary>
public enum LoadingPhase {
  /// <summary>
  /// Declaration order sets which phase counts as lowest, so keep it.
  /// </summary>
  BUNDLES,
  POSTACTIONS,
  FINISHED
}
