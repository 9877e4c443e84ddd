using System.Collections.Generic;

namespace NorleRio
{
  /// <summary>
  /// Generic list that MessLog buffers its lines in.
  /// </summary>
  public class TList<T> : List<T>
  {
  }
}
