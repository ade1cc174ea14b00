namespace jalriren.entities
{
    /// <summary>
    /// Posições (coordenadas) do slip de etiquetas, passadas de uma etiqueta à seguinte ao montar o lote.
    /// Nenhum campo é lido ou gravado pelos chamadores.
    /// </summary>
    public class SlipPosicao
    {
    }
}
