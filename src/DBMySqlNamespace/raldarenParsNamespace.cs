namespace raldarenParsNamespace
{
}
