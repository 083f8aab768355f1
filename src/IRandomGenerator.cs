/// <summary>
/// A random source that returns either a float or an int between two given bounds.
/// </summary>
public interface IRandomGenerator {
  float GetFloat();
  int GetInt(int lower, int upper);
}
