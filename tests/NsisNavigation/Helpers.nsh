; helper definitions
!define HELPERS_VERSION 1
