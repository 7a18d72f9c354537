/*
 * Names the two directions a quantization step can take, with explicit values.
 */
namespace LogViewer.Contracts
{
  public enum QuantizationChangeDirection
  {
    Decrease = 0, Increase = 1
  }
}
