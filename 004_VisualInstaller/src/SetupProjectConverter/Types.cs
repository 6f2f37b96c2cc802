namespace VisualInstaller.Types
{
    // The converter's model files import this namespace; what they use from it stands in
    // SetupProjectConverter.
}
